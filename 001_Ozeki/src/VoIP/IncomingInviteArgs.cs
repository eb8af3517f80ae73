/*
 * Carries a new incoming INVITE to subscribers of InviteUAS.IncomingCallReceived. It holds the
 * parsed headers, the new call's basic info, its pending dialog ID, and a DialogID that already
 * contains a freshly generated to-tag. It also holds any Authorization or Proxy-Authorization
 * header from the request, or null when the header is absent.
 */
namespace Ozeki.VoIP
{
    using System;
    using Ozeki.Common;

    public class IncomingInviteArgs : EventArgs
    {
        public InviteHeaders Headers
        {
            get;
            set;
        }

        public SIPCallBasicInfo BasicInfo
        {
            get;
            set;
        }

        public DialogID DialogID
        {
            get;
            set;
        }

        public PendingDialogID PendingDialogID
        {
            get;
            set;
        }

        public Authorization WWWAuthHeader
        {
            get;
            set;
        }

        public ProxyAuthorization ProxyAuthHeader
        {
            get;
            set;
        }
    }

}
