/*
 * Answers incoming OPTIONS requests. HandleRequest first sends a response with Allow, Accept,
 * Supported and Accept-Language headers. Its status code comes from the matching user agent
 * instance's IOptionsReceiver, or is 200 when there is no receiver or the request is mid-dialog.
 * The same receiver is then given the request's parsed content. The response is transmitted before
 * the receiver is notified, so a receiver sees the request only after it has been answered.
 * UserAgent must be set, as UserAgentLayer.RegisterUserAgentExtension does, before HandleRequest
 * runs.
 */
namespace Ozeki.VoIP
{
    public class OptionsUAS : IUASExtension
    {
        public OptionsUAS(Ozeki.Common.DependencyContainer container)
        {
            _messageFactory = container.Resolve<MessageFactory>();
            _uaContainer = container.Resolve<UAInstanceContainer>();
        }

        public IUserAgentLayer UserAgent { get; set; }

        public bool CanHandleRequest(Request req)
        {
            if (!SIPMessageUtils.IsRequest(req, MethodType.Options))
            {
                return false;
            }

            return true;
        }

        public void HandleRequest(Request req)
        {
            int code = GetResponseCode(req);
            Response response = _messageFactory.GenerateResponse(req, code);
            SetUADefaults(response);
            UserAgent.TransmitMessage(response);

            // This repeats the instance lookup from GetResponseCode but without the mid-dialog
            // check, so a mid-dialog request still reaches the receiver even though its response
            // code was fixed at 200.
            IUserAgentInstance clientInstance = _uaContainer.Get(req);
            if (clientInstance == null)
            {
                return;
            }

            IOptionsReceiver optionsReceiver = clientInstance.GetManager<IOptionsReceiver>();
            if (optionsReceiver == null)
            {
                return;
            }

            OptionsResult optionsResult = OptionsResultEx.CreateFromSIPMessage(req);
            optionsReceiver.OnRequestReceived(optionsResult);
        }

        /// <summary>
        /// Starts at 200 and lets the receiver choose another code only for a request outside a
        /// dialog that resolves to an instance with an IOptionsReceiver. Every other path keeps
        /// 200, so a mid-dialog OPTIONS gets 200 whatever its receiver would return.
        /// </summary>
        private int GetResponseCode(Request req)
        {
            int responseCode = 200;
            if (SIPMessageUtils.IsMidDialogRequest(req))
            {
                return responseCode;
            }
            IUserAgentInstance clientInstance = _uaContainer.Get(req);
            if (clientInstance == null)
            {
                return responseCode;
            }

            IOptionsReceiver optionsReceiver = clientInstance.GetManager<IOptionsReceiver>();
            if (optionsReceiver == null)
            {
                return responseCode;
            }

            return optionsReceiver.GetResponseCode();
        }

        private void SetUADefaults(Response resp)
        {
            _messageFactory.SetAllow(resp);
            _messageFactory.SetAccept(resp);
            _messageFactory.SetSupported(resp);
            _messageFactory.SetAcceptLanguage(resp);
        }

        private MessageFactory _messageFactory;
        private UAInstanceContainer _uaContainer;
    }
}
