/*
 * Carries the data for an attended transfer, in which the call is replaced by an existing call to
 * the target. The four-argument constructor is the one ScheduledReferManager uses for an incoming
 * request; the string one leaves ReplacesDialogID and TargetSIPAddress null.
 */
namespace Ozeki.VoIP
{
    public class AttendedTransferArgs : BaseTransferArgs
    {
        public ISessionCall Transferor
        {
            get;
            set;
        }

        public ISessionCall Target
        {
            get;
            set;
        }

        public SIPAddress TargetSIPAddress
        {
            get;
            set;
        }

        public DialogID ReplacesDialogID
        {
            get;
            set;
        }

        public AttendedTransferArgs(SIPAddress referredBy, ISessionCall target, DialogID targetDialogID, SIPAddress targetSIPAddress)
            : base(referredBy)
        {
            this.Target = target;
            this.ReplacesDialogID = targetDialogID;
            this.TargetSIPAddress = targetSIPAddress;
        }

        public AttendedTransferArgs(string referredBy, ISessionCall target)
            : base(referredBy)
        {
            this.Target = target;
        }
    }
}
