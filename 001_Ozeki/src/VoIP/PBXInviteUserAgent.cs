/*
 * Turns incoming INVITE requests into PBX calls. The constructor subscribes to the invite server's
 * IncomingCallReceived event. Each event builds a PBXSIPCall, stores it in the call container
 * under the pending dialog ID, copies any authorization nonce onto it, and only then hands it to
 * the PBX.
 */
using Ozeki.Common;
namespace Ozeki.VoIP
{
    internal class PBXInviteUserAgent
    {
        private InviteUAS _inviteUAS;
        private IPBXBase _pbxBase;
        private SIPCallContainer _callContainer;
        private DependencyContainer _dependencyContainer;

        public PBXInviteUserAgent(DependencyContainer container)
        {
            _dependencyContainer = container;
            _pbxBase = container.Resolve<IPBXBase>();
            _callContainer = container.Resolve<SIPCallContainer>();
            _inviteUAS = container.Resolve<InviteUAS>();
            _inviteUAS.IncomingCallReceived += InviteUAS_IncomingCallReceived;
        }

        private void InviteUAS_IncomingCallReceived(object sender, IncomingInviteArgs e)
        {
            // The owner is cast with as, so an owner that is not an IPBXSIPClient reaches the call
            // as null.
            var call = new PBXSIPCall(e.BasicInfo.Owner as IPBXSIPClient, e.DialogID, e.BasicInfo, e.Headers, _dependencyContainer);
            _callContainer.AddPendingCall(e.PendingDialogID, call);
            SetNonceToCall(call, e);
            _pbxBase.OnCallRequestReceived(call);
        }

        private void SetNonceToCall(PBXSIPCall call, IncomingInviteArgs e)
        {
            Credentials credentials = null;
            if (e.WWWAuthHeader != null)
                credentials = e.WWWAuthHeader.Credentials;
            // This header is checked second, so when both headers are present the proxy
            // authorization credentials win.
            if (e.ProxyAuthHeader != null)
                credentials = e.ProxyAuthHeader.Credentials;
            if (credentials != null)
            {
                DigestElement nonce = credentials.GetResponseItem(DigElementType.Nonce);
                if (nonce != null)
                    call.Nonce = nonce.Value;
            }
        }
    }
}
