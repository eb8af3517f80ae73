/*
 * Screens incoming requests that carry a Replaces header before normal INVITE handling. It sends
 * an error response and returns true to stop processing when the header is repeated, the method is
 * not INVITE, or the named dialog is unknown or was not created by an INVITE. Otherwise it returns
 * false so processing continues.
 */
namespace Ozeki.VoIP {
    using Ozeki.Common;

    public class ReplacesInviteUserAgentExtension : IInviteUserAgentExtension {

        public string Name {
            get { return "Replaces"; }
        }

        public IUserAgentLayer UserAgent { get; set; }

        private readonly MessageFactory _messageFactory;
        private readonly IDialogContainer _dialogContainer;

        public ReplacesInviteUserAgentExtension(DependencyContainer container) {
            _messageFactory = container.Resolve<MessageFactory>();
            _dialogContainer = container.Resolve<IDialogContainer>();
        }

        public bool ProcessRequest(Request req, InviteHeaders details) {
            int replaceCount;
            var info = ReplacesHeader.GetFromSIPMessage(req, out replaceCount);
            // The extension does not apply when there is no usable Replaces header with both tags.
            if (info == null) {
                return false;
            }
            // More than one Replaces header, or a Replaces header on a method other than INVITE,
            // gets a 400 response.
            if (replaceCount > 1 || req.RequestLine.Method.Type != MethodType.Invite) {
                var ansb = _messageFactory.GenerateResponse(req, 400, true, null, null);
                this.UserAgent.TransmitMessage(ansb);
                return true;
            }

            var dialog = _dialogContainer.TryGetDialog(info.ReplaceDialogID);
            if (dialog == null) {
                var replaceDialogNotFoundResp = _messageFactory.GenerateResponse(req, 481, true, null, null);
                this.UserAgent.TransmitMessage(replaceDialogNotFoundResp);
                return true;
            }
            // A dialog that exists but was not started by an INVITE is answered with 481, the same
            // as a missing dialog.
            if (dialog.RequestMessage.RequestLine.Method.Type != MethodType.Invite) {
                var replaceDialogInvalidPlacementResp = _messageFactory.GenerateResponse(req, 481, true, null, null);
                this.UserAgent.TransmitMessage(replaceDialogInvalidPlacementResp);
                return true;
            }
            return false;
        }
    }
}
