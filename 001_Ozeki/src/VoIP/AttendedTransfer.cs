/*
 * Holds the parties of an attended transfer. The base class keeps the transferor, the transferee
 * and the upper session, and this class adds the target call, its party and a second call session
 * that receives transfer state updates.
 */
namespace Ozeki.VoIP
{
    internal class AttendedTransfer : Transfer
    {
        public override TransferType TransferType { get { return TransferType.AttendedTransfer; } }
        public CallParty TargetParty { get; private set; }
        public ISessionCall Target { get; private set; }
        public CallSession AttendedSession { get; private set; }

        public AttendedTransfer(ISessionCall transferor, ISessionCall transferee, ISessionCall target, CallParty targetParty, IUpperSession session, CallSession attendedSession)
            : base(transferor, transferee, session)
        {
            TargetParty = targetParty;
            Target = target;
            AttendedSession = attendedSession;
        }

        protected override void OnNotify(TransferState transferState)
        {
            // Trying and Completed are dropped here, and every other state is passed on to
            // AttendedSession, so AttendedSession must be non-null whenever such a state arrives.
            switch (transferState)
            {
                case TransferState.Trying :
                case TransferState.Completed :
                    break;
                default :
                    AttendedSession.NotifyTransferState(transferState);
                    break;
            }
        }
    }
}
