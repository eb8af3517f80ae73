namespace Ozeki.VoIP
{
    using System.Text;

    /// <summary>
    /// Carries the target of a blind transfer as a user string and, when known, a full SIP address.
    /// </summary>
    public class BlindTransferArgs : BaseTransferArgs
    {
        public string Target
        {
            get;
            private set;
        }

        public SIPAddress TargetSIPAddress
        {
            get;
            private set;
        }

        public BlindTransferArgs(string referredBy, string target)
            : base(referredBy)
        {
            // DialInfo splits the dialed string; TargetSIPAddress may remain null, and
            // BlindTransferSenderTask then builds it from Target.
            DialInfo dialInfo = new DialInfo(target);
            this.Target = dialInfo.Dialed;
            this.TargetSIPAddress = dialInfo.SIPDialed;
        }

        public BlindTransferArgs(SIPAddress referredBy, SIPAddress target)
            : base(referredBy)
        {
            this.Target = target.UserName;
            this.TargetSIPAddress = target;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Target);
            // Gives "Target (address)" when a SIP address is known, or just Target otherwise.
            if (TargetSIPAddress != null)
                sb.Append(" (" + TargetSIPAddress.ToString() + ")");
            return sb.ToString();
        }
    }
}
