/*
 * Handles incoming MESSAGE requests on the server side. HandleRequest tries the in-dialog path
 * first, which applies only when a dialog ID can be computed from the request and which raises
 * InDialogMessageReceived. Otherwise the out-of-dialog path finds the user agent instance and
 * passes the message to its instant message receiver. Both paths build an InstantMessage from the
 * From, To and Content-Type headers and answer 400 when Content-Type is missing, 200 otherwise.
 * UserAgent must be set before any request arrives, because every response is sent through it.
 */
namespace Ozeki.VoIP {

    using System;
    using Ozeki.Common;

    public class InstantMessageUAS : IUASExtension {
        public IUserAgentLayer                       UserAgent          { get; set; }

        private readonly MessageFactory              _messageFactory;
        private readonly UAInstanceContainer         _uaContainer;

        public InstantMessageUAS(DependencyContainer container) {
            _messageFactory = container.Resolve<MessageFactory>();
            _uaContainer    = container.Resolve<UAInstanceContainer>();
        }

        public bool CanHandleRequest(Request req) {
            // Only MESSAGE requests are claimed; all other requests are left to other extensions.
            if (!SIPMessageUtils.IsRequest(req, "MESSAGE")) {
                return false;
            }
            return true;
        }

        public void HandleRequest(Request req) {
            if(!HandleInDialogMessageRequest(req)) {
                HandleOutofDialogMessageRequest(req);
            }
        }

        public event EventHandler<SIPInstantMessageRequestArgs> InDialogMessageReceived;

        private bool HandleInDialogMessageRequest(Request req) {
            // A null dialog ID means the request is not tied to a dialog, so returning false sends
            // it down the out-of-dialog path.
            if (DialogID.UASCalculateFromSIPMessage(req) == null) {
                return false;
            }
            var im = CreateMessage(req);
            if (im == null) {
                var resp = _messageFactory.GenerateResponse(req, 400);
                UserAgent.TransmitMessage(resp);
                return true;
            }
            // DialogIDs is filled only on this path; out-of-dialog event args carry just the
            // message.
            var args = new SIPInstantMessageRequestArgs { Message = im, DialogIDs = DialogIDs.CreateFromSIPMessage(req) };
            OnInDialogMessageReceived(args);
            SendResponse(req, 200);
            return true;
        }

        private void HandleOutofDialogMessageRequest(Request req) {
            var im = CreateMessage(req);
            if (im == null) {
                var resp =_messageFactory.GenerateResponse(req, 400);
                UserAgent.TransmitMessage(resp);
                return;
            }
            var ua = _uaContainer.Get(req);
            // When there is no matching user agent instance, or it has no receiver, the message is
            // not delivered but is still answered with 200.
            if (ua == null) {
                SendResponse(req, 200);
                return;
            }
            var receiver = ua.GetManager<IInstantMessageReceiver>();
            if (receiver == null) {
                SendResponse(req, 200);
                return;
            }
            var args = new SIPInstantMessageRequestArgs {Message = im};
            receiver.OnRequestReceived(args);
            SendResponse(req, 200);
        }

        private void SendResponse(Request req, int statusCode) {
            var resp = _messageFactory.GenerateResponse(req, statusCode);
            UserAgent.TransmitMessage(resp);
        }

        InstantMessage CreateMessage(Request req) {
            var from = req.GetHeader(HeaderType.From) as From;
            var to = req.GetHeader(HeaderType.To) as To;
            var content = req.GetHeader(HeaderType.ContentType) as ContentType;
            // A missing Content-Type yields null, and both callers turn that into a 400 response.
            if (content == null) {
                return null;
            }
            var contentType = content.MediaType.SIPStringPart();
            return new InstantMessage(from.UsernameAndHostname, to.UsernameAndHostname, req.Body, contentType);
        }

        void OnInDialogMessageReceived(SIPInstantMessageRequestArgs args) {
            // Copying the handler first means a subscriber removed between the check and the call
            // cannot cause a call through null.
            var inDialogMessageReceived = InDialogMessageReceived;
            if(inDialogMessageReceived != null) {
                inDialogMessageReceived(this, args);
            }                                              
        }
    }
}
