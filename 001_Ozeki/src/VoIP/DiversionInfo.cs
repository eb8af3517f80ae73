using System;

namespace Ozeki.VoIP
{
    public class DiversionInfo : EventArgs
    {
        /// The target SIP address to divert the call to.
        public SIPAddress TargetSIPAddress { get; internal set; }
        /// The user name of the diversion target.
        public string Target { get; internal set; }
        /// The reason of the diversion.
        public string Reason { get; internal set; }
        /// How many times was the original target called before diverting to this one.
        public int Counter { get; internal set; }
        /// How many times can the originally diverted calls be diverted to this target.
        public int Limit { get; internal set; }
        /// Privacy descriptor for the diversion. If empty, the diversion is not concealing the source.  
        public string Privacy { get; internal set; }
        /// Screening descriptor for the diversion. If empty, the diversion is not screening the target.
        public string Screen { get; internal set; }

        /// <summary>
        /// The received extensions within the address.
        /// </summary>
        public string[] Extensions { get; internal set; }

        /// <summary>
        /// A null target is allowed; Target then stays null while TargetSIPAddress holds null.
        /// </summary>
        public DiversionInfo(SIPAddress target)
        {
            this.TargetSIPAddress = target;
            if (target != null)
                this.Target = target.UserName;
            // -1 marks counter and limit as absent, matching the Diversion header, which writes
            // them only when they are above -1.
            this.Counter = -1;
            this.Limit = -1;
            // An empty array rather than null, so readers can enumerate without a null check.
            this.Extensions = new string[0];
        }
    }
}
