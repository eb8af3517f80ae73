/*
 * Answers incoming SIP INFO requests and passes their typed content on to subscribers.
 * CanHandleRequest accepts only INFO requests. HandleRequest replies to each one through
 * UserAgent, builds an InfoData from the Content-Type header and body, and raises
 * InfoRequestReceived with the dialog id. UserAgent must be set before HandleRequest runs, because
 * both the 415 and the 200 reply are sent through it.
 */
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// User Agent Server class that implements INFO method supported by RFC 6086
    /// </summary>
    public class InfoUAS : IUASExtension
    {
        /// <summary>
        /// Resolved once in the constructor and used only to build the 415 and 200 replies.
        /// </summary>
        private MessageFactory _messageFactory;

        /// <summary>
        /// Occures when INFO request message received
        /// </summary>
        public event EventHandler<InfoRequestArgs> InfoRequestReceived;

        /// <summary>
        /// InfoUAS constructor
        /// </summary>
        /// <param name="container"></param>
        public InfoUAS(Ozeki.Common.DependencyContainer container)
        {
            _messageFactory = container.Resolve<MessageFactory>();
        }

        /// <summary>
        /// <see cref="IUASExtension.UserAgent"/>
        /// </summary>
        public IUserAgentLayer UserAgent { get; set; }

        /// <summary>
        /// <see cref="IUASExtension.CanHandleRequest(Request)"/>
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public bool CanHandleRequest(Request req)
        {
            if (!SIPMessageUtils.IsRequest(req, "INFO")) return false;
            return true;
        }

        /// <summary>
        /// <see cref="IUASExtension.HandleRequest(Request)"/>
        /// </summary>
        /// <param name="req"></param>
        public void HandleRequest(Request req)
        {
            // The header supplies the media type and subtype for InfoData. If it is absent, or is
            // not a ContentType, the content cannot be typed, so the request is answered with 415
            // and no event is raised.
            ContentType requestContentType = req.GetHeader(HeaderType.ContentType) as ContentType;
            if(requestContentType == null)
            {
                Response unsupportedMediaTypeResp = _messageFactory.GenerateResponse(req, 415,
                    true);
                UserAgent.TransmitMessage(unsupportedMediaTypeResp);
                return;
            }

            // The 200 reply is sent before the dialog id is checked. A request that lacks either
            // the To or the From tag is still acknowledged, but it raises no event.
            Response okResp = _messageFactory.GenerateResponse(req, 200, true);
            UserAgent.TransmitMessage(okResp);

            // This is the UAS view of the dialog: the From tag becomes RemoteTag and the To tag
            // becomes LocalTag.
            DialogID dialogID = DialogID.UASCalculateFromSIPMessage(req);
            if (dialogID == null) return;

            InfoData data = new InfoData(requestContentType.MediaType.MTypeToken, requestContentType.MediaType.MSubType,
                req.Body);
            InfoRequestArgs args = new InfoRequestArgs();
            args.DialogID = dialogID;
            args.Package = data;
            OnInfoPackageReceived(args);
        }

        private void OnInfoPackageReceived(InfoRequestArgs args)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a call on null.
            var handler = InfoRequestReceived;
            if (handler != null)
                handler(this, args);
        }
    }
}
