/*
 * Marks REFER requests as dialog-creating for the dialog manager and answers false to every other
 * dialog question.
 */
namespace Ozeki.VoIP {

    internal sealed class DMExtension : IDialogManagerExtension {

        public bool DoesCreateDialog(Request req) {
            // REFER arrives as an extension method, so the method type is checked first and then
            // the token is compared case-sensitively.
            return req.RequestLine.Method.Type == MethodType.Extension && req.RequestLine.Method.Token.Equals("REFER");
        }


        public bool IsTargetRefreshRequest(MethodType method) {
            return false;
        }


        public bool DoesEstablishDialog(Response resp) {
            return false;
        }


        public bool IsAppropriateMessage(SIPMessage msg) {
            return false;
        }


        public bool IsDialogTerminateRequest(SIPMessage msg) {
            return false;
        }
    }
}
