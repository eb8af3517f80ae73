using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// UAS part of the call manager, handles BYE requests
    /// </summary>
    public class ByeUAS : IUASExtension
    {
        private MessageFactory _messageFactory;
        private CallHelper _callHelper;

        /// <summary>
        /// Creates new BYE UAS
        /// </summary>
        /// <param name="container">Dependency container used to resolve components</param>
        public ByeUAS(DependencyContainer container)
        {
            this._messageFactory = container.Resolve<MessageFactory>();
            this._callHelper = container.Resolve<CallHelper>();
        }

        /// <summary>
        /// User agent
        /// </summary>
        public IUserAgentLayer UserAgent { get; set; }

        /// <summary>
        /// Checks if can be handled
        /// </summary>
        /// <param name="req">Request</param>
        /// <returns>True if can be handled, false if can not be</returns>
        public bool CanHandleRequest(Request req)
        {
            if (!SIPMessageUtils.IsRequest(req, MethodType.Bye))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles the BYE request
        /// </summary>
        /// <param name="req">Request</param>
        public void HandleRequest(Request req)
        {
            IBaseSIPCall sipCall = this._callHelper.GetCall(req);

            if (sipCall == null)
            {
                // A BYE for an unknown call gets a 481 response when a dialog ID can be computed;
                // otherwise it is dropped.
                DialogID dialogID = DialogID.UASCalculateFromSIPMessage(req);
                if (dialogID == null)
                {
                    return;
                }

                Response notFound = this._messageFactory.GenerateResponse(req, 481, dialogID, null);
                this.UserAgent.TransmitMessage(notFound);

                return;
            }

            // 200 OK is sent before the call is removed, and the receiver is notified last.
            Response ok = this._messageFactory.GenerateResponse(req, 200, sipCall.DialogID, null);
            this.UserAgent.TransmitMessage(ok);

            this._callHelper.RemoveCall(sipCall);

            var byeReceiver = sipCall.GetManager<IByeReceiver>();
            if (byeReceiver == null)
            {
                return;
            }

            var args = new ByeRequestArgs();
            byeReceiver.OnRequestReceived(args);
        }
    }
}
