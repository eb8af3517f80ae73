/*
 * Delivers in-dialog MESSAGE and INFO requests to the call they belong to. When built, it
 * subscribes to the two server-side user agents. It then looks the call up by dialog ID and hands
 * the request to the call's matching receiver manager.
 */
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class InDialogRequestRouter
    {
        private CallHelper _callHelper;
        private InstantMessageUAS _messageUAS;
        private InfoUAS _infoUA;

        public InDialogRequestRouter(DependencyContainer container)
        {
            _callHelper = container.Resolve<CallHelper>();
            _messageUAS = container.Resolve<InstantMessageUAS>();
            _messageUAS.InDialogMessageReceived += MessageUAS_InDialogMessageReceived;
            _infoUA = container.Resolve<InfoUAS>();
            _infoUA.InfoRequestReceived += InfoUA_InfoRequestReceived;
        }
        
        private void MessageUAS_InDialogMessageReceived(object sender, SIPInstantMessageRequestArgs e)
        {
            IBaseSIPCall call = _callHelper.GetCall(e.DialogIDs);

            // A request whose dialog matches no call, or whose call has no instant message
            // receiver, is dropped here.
            if (call == null)
                return;

            IInstantMessageReceiver receiver = call.GetManager<IInstantMessageReceiver>();

            if (receiver == null)
                return;

            receiver.OnRequestReceived(e);
        }

        private void InfoUA_InfoRequestReceived(object sender, InfoRequestArgs e)
        {
            IBaseSIPCall call = _callHelper.GetCall(e.DialogID);

            // Same rule for INFO: no call or no IInfoReceiver means the request goes nowhere.
            if(call == null)
                return;

            IInfoReceiver receiver = call.GetManager<IInfoReceiver>();

            if(receiver == null)
                return;

            receiver.OnRequestReceived(e);
        }
    }
}
