/*
 * Screens incoming requests against size and hop-count limits and answers a request that breaks
 * one with the matching SIP error response. HandleMessage runs its checks in a fixed order and
 * stops at the first one that fails. That check has already transmitted the error through the user
 * agent layer given to SetUserAgent. The result is true when an error was found and false when
 * every check passed.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;

    public class GeneralErrorHandler
    {
        private MessageFactory _messageFactory;
        private IUserAgentLayer _userAgent;

        /// <summary>
        /// Limits are counted in characters of each part's SIP string form: 2048 for the
        /// Request-URI, and 8192 each for the body and for the whole message.
        /// </summary>
        const int RequestURIMaxLength = 2048;
        const int RequestBodyMaxLength = 8192;
        const int MessageMaxLength = 8192;

        /// <summary>
        /// Only the message factory is resolved here. The user agent layer arrives later through
        /// SetUserAgent and must be set before a failing check tries to transmit.
        /// </summary>
        public GeneralErrorHandler(DependencyContainer container)
        {
            _messageFactory = container.Resolve<MessageFactory>();
        }

        public void SetUserAgent(IUserAgentLayer ua)
        {
            _userAgent = ua;
        }

        /// <summary>
        /// Processes a request, and send reponse in case of error.
        /// </summary>
        /// <param name="req"></param>
        /// <returns>true if error found</returns>
        public bool HandleMessage(Request req)
        {
            // Whole-message length is checked first, so an oversized request gets Message Too
            // Large before the narrower body and URI checks run. At most one error response is
            // sent per request.
            if (!CheckMessageLength(req))
                return true;

            if (!CheckRequestBodyLength(req))
                return true;

            if (!CheckRequestURILength(req))
                return true;

            if (!CheckRequestURIScheme(req))
                return true;

            if (!CheckHopcount(req))
                return true;

            return false;
        }

        private bool CheckRequestBodyLength(Request req)
        {
            if (req.Body.Length > RequestBodyMaxLength)
            {
                Response msg = _messageFactory.GenerateResponse(req, ResponseCode.RequestEntityTooLarge, true);
                // When the factory returns null nothing is sent, yet the check still reports
                // failure.
                if (msg != null)
                    _userAgent.TransmitMessage(msg);

                return false;
            }

            return true;
        }

        private bool CheckRequestURILength(Request req)
        {
            if (req.RequestLine.Uri.SIPStringPart().Length > RequestURIMaxLength)
            {
                Response msg = _messageFactory.GenerateResponse(req, ResponseCode.RequestURITooLarge, true);
                if (msg != null)
                    _userAgent.TransmitMessage(msg);

                return false;
            }

            return true;
        }

        private bool CheckRequestURIScheme(Request req)
        {
            return true;
        }

        private bool CheckHopcount(Request req)
        {
            if (req.MaxForwards != null)
            {
                // The header's string form is split at the first colon only, so "Max-Forwards: 0"
                // gives "Max-Forwards" and " 0". After trimming, only exactly "0" triggers Too
                // Many Hops; "70", or a string without a colon, passes.
                string[] temp = req.MaxForwards.SIPStringPart().Split(":".ToCharArray(), 2);
                if (temp.Length != 2) return true;

                if (!temp[1].Trim().Equals("0"))
                    return true;

                Response msg = _messageFactory.GenerateResponse(req, ResponseCode.TooManyHops, true);
                if (msg != null)
                    _userAgent.TransmitMessage(msg);

                return false;
            }

            return true;
        }

        private bool CheckMessageLength(Request req)
        {
            if (req.SIPStringPart().Length > MessageMaxLength)
            {
                Response msg = _messageFactory.GenerateResponse(req, ResponseCode.MessageTooLarge, true);
                if (msg != null)
                    _userAgent.TransmitMessage(msg);

                return false;
            }

            return true;
        }
    }

}
