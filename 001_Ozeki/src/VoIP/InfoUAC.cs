using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// User Agent Client class that implements INFO method supported by RFC 6086
    /// </summary>
    public class InfoUAC : IUACExtension, IInfoSenderUA
    {
        private MessageFactory _messageFactory;
        private IDialogContainer _dialogContainer;
        private UAInstanceContainer _uaContainer;
        private ITransactionContainer _transactionContainer;
        private CallHelper _callHelper;

        /// <summary>
        /// InfoUAC constructor
        /// </summary>
        /// <param name="container"></param>
        public InfoUAC(DependencyContainer container)
        {
            _messageFactory = container.Resolve<MessageFactory>();
            _dialogContainer = container.Resolve<IDialogContainer>();
            _uaContainer = container.Resolve<UAInstanceContainer>();
            _transactionContainer = container.Resolve<ITransactionContainer>();
            _callHelper = container.Resolve<CallHelper>();

            // This subscribes to every transaction error in the shared container; the handler
            // passes on only those of INFO requests.
            _transactionContainer.TransactionError += TransactionContainer_TransactionError;
        }

        /// <summary>
        /// <see cref="IUACExtension.UserAgent"/>
        /// </summary>
        public IUserAgentLayer UserAgent { get; set; }

        /// <summary>
        /// <see cref="IUACExtension.CanHandleResponse(Response)"/>
        /// </summary>
        /// <param name="resp"></param>
        /// <returns></returns>
        public bool CanHandleResponse(Response resp)
        {
            // Only responses to INFO requests are claimed here, so other extensions still get the
            // other responses.
            if (!SIPMessageUtils.IsResponse(resp, "INFO")) return false;
            return true;
        }

        /// <summary>
        /// <see cref="IUACExtension.HandleResponse(Response)"/>
        /// </summary>
        /// <param name="resp"></param>
        public void HandleResponse(Response resp)
        {
            SIPInfoResponse infoResp = new SIPInfoResponse();
            infoResp.SetFromSIPMessage(resp);
            ReceiveResponse(resp, infoResp);
        }

        /// <summary>
        /// Send INFO message
        /// </summary>
        /// <param name="dialogID">Dialog id of existing dialog. <see cref="DialogID"/></param>
        /// <param name="mimeType">Type of the information</param>
        /// <param name="subMimeType">Sub type of the information</param>
        /// <param name="contents">Body of the message</param>
        /// <returns></returns>
        public bool SendINFORequest(DialogID dialogID, string mimeType, string subMimeType, string contents)
        {
            InfoData infoData = new InfoData(mimeType, subMimeType, contents);
            return SendINFORequest(null, dialogID, infoData);
        }

        /// <summary>
        /// Send INFO message
        /// </summary>
        /// <param name="owner">Owner of the message</param>
        /// <param name="dialogID">Dialog id of existing dialog. <see cref="DialogID"/></param>
        /// <param name="data">Body of INFO. <see cref="InfoData"/></param>
        /// <returns></returns>
        public bool SendINFORequest(IUserAgentInstance owner, DialogID dialogID, InfoData data)
        {
            // Each missing piece ends the send with false: no dialog ID, no live dialog, no call,
            // or no request built. Nothing is sent in any of these cases.
            if (dialogID == null) return false;
            var dialog = _dialogContainer.TryGetDialog(dialogID);
            if (dialog == null) return false;

            // The transport comes from the call, so the INFO goes out over the same connection the
            // call uses.
            var call = _callHelper.GetCall(dialogID);
            if (call == null) return false;

            Request req = _messageFactory.GenerateMidDialogRequest(dialog, new Method("INFO"), 
                call.BasicInfo.TransportInfo);
            if (req == null) return false;

            req.AddHeader(new ContentType(new VoIPMediaType(data.MimeType, data.SubMimeType)));
            req.SetBody(data.Content);
            // The owner is registered against the transaction before the request is sent. A
            // response that arrives straight away can then still be matched to its owner.
            _uaContainer.AddByTransaction(req, owner);
            UserAgent.TransmitMessage(req);
            return true;
        }

        private void ReceiveResponse(SIPMessage msg, SIPInfoResponse result)
        {
            // The call is found from the message's headers. Responses and timeouts for unknown
            // calls, or for calls without an IInfoReceiver, are dropped without notice.
            var baseCall = _callHelper.GetCall((SIPMessage)msg);
            if (baseCall == null) return;
            IInfoReceiver receiver = baseCall.GetManager<IInfoReceiver>();
            if (receiver == null) return;
            receiver.OnResponseReceived(result);
        }

        private void TransactionContainer_TransactionError(object sender, TransactionErrorEventArgs e)
        {
            // The report is built from the original request, because no response exists. The error
            // is always marked TimedOut, whatever caused the transaction to fail.
            var req = e.Transaction.RequestMessage;
            if (!SIPMessageUtils.IsRequest(req, "INFO")) return;
            SIPInfoResponse infoResp = new SIPInfoResponse();
            infoResp.Error = SIPRequestError.TimedOut;
            ReceiveResponse(req, infoResp);
        }        
    }
}
