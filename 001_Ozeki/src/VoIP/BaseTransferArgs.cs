namespace Ozeki.VoIP
{
    using System;

    /// <summary>
    /// Transfer data shared by blind and attended transfers. ReferredBy is set by both
    /// constructors, while ReferredBySIPAddress stays null unless a SIPAddress was given. CSeq and
    /// CallID default to 0 and null; outgoing tasks use them for the task ID and copy them into
    /// transfer responses.
    /// </summary>
    public class BaseTransferArgs : EventArgs
    {
        public string ReferredBy
        {
            get;
            private set;
        }

        public SIPAddress ReferredBySIPAddress
        {
            get;
            private set;
        }

        public int CSeq
        {
            get;
            set;
        }

        public string CallID
        {
            get;
            set;
        }

        public BaseTransferArgs(string referredBy)
        {
            ReferredBy = referredBy;
        }

        public BaseTransferArgs(SIPAddress referredBy)
        {
            this.ReferredBy = referredBy.UserName;
            this.ReferredBySIPAddress = referredBy;
        }
    }
}
