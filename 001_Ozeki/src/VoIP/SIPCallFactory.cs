/*
 * Creates SIP calls, passing them the shared dependency container. Incoming calls are registered
 * as pending under the given pending dialog ID before being returned. Outgoing calls get a pending
 * dialog ID built from the call ID and From tag with a null third part, and are not registered
 * here.
 */
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
	internal class SIPCallFactory : ISIPCallFactory
	{
        private DependencyContainer _dependencyContainer;
        private SIPCallContainer _callContainer;
        private IIDFactory _idFactory;

        public SIPCallFactory(DependencyContainer container)
        {
            _dependencyContainer = container;
            _callContainer = container.Resolve<SIPCallContainer>();
            _idFactory = container.Resolve<IIDFactory>();
        }

        public SIPCall CreateIncomingCall(IExtensionBase owner, PendingDialogID pDialogID, DialogID dialogID, SIPCallBasicInfo basicInfo, InviteHeaders headers)
        {
            var call = new SIPCall(owner, dialogID, basicInfo, headers, _dependencyContainer);
            _callContainer.AddPendingCall(pDialogID, call);
            return call;
        }

        public SIPCall CreateOutgoingCall(IExtensionBase owner, SIPCallBasicInfo basicInfo, DialInfo dialInfo)
        {
            var dialogID = new PendingDialogID(basicInfo.CallID, basicInfo.FromTag, null);
            return new SIPCall(owner, dialogID, basicInfo, dialInfo, _dependencyContainer);
        }
    }
}
