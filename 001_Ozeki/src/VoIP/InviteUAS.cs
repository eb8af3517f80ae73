/*
 * Receives INVITE requests and sorts them into three paths. Registered invite extensions get the
 * first chance, in registration order, and the first that returns true consumes the request.
 * Otherwise an INVITE matching an existing call goes to that call's ISIPInviteReceiver. An INVITE
 * with no call, no dialog ID and no pending call becomes a new incoming call reported through
 * IncomingCallReceived, and the remaining cases get 481. A new call is refused with 400 when no
 * pending dialog ID can be computed, and with 404 when no local user agent instance matches.
 */
namespace Ozeki.VoIP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ozeki.Common;

    //Processing requests (RFC 3261, Section 8.2 - page 46++)
    public class InviteUAS : IUASExtension
    {
        private MessageFactory _messageFactory;
        private SIPCallContainer _callContainer;
        private CallHelper _callHelper;
        private IIDFactory _idGenerator;
        private UAInstanceContainer _uaContainer;
        private ILog _logger;

        public event EventHandler<IncomingInviteArgs> IncomingCallReceived;
        /// <summary>
        /// Extensions are consulted in the order they were added, and there is no way to remove
        /// one.
        /// </summary>
        private List<IInviteUserAgentExtension> _extensions;

        public InviteUAS(DependencyContainer container)
        {
            _messageFactory = container.Resolve<MessageFactory>();
            _callContainer = container.Resolve<SIPCallContainer>();
            _callHelper = container.Resolve<CallHelper>();
            _idGenerator = container.Resolve<IIDFactory>();
            _uaContainer = container.Resolve<UAInstanceContainer>();
            _extensions = new List<IInviteUserAgentExtension>();
            _logger = LogManager.GetLogger("SIP.UserAgentLayer.CallManager");
        }

        public IUserAgentLayer UserAgent
        {
            get;
            set;
        }

        public bool CanHandleRequest(Request req)
        {
            if (!SIPMessageUtils.IsRequest(req, MethodType.Invite))
                return false;

            return true;
        }

        public void HandleRequest(Request req)
        {
            // The headers are parsed once here and shared by the extensions, the call's invite
            // receiver and the new-call event. Contact takes only the first Contact value and is
            // null when there is none.
            InviteHeaders headers = new InviteHeaders();
            headers.RequestURI = InternalSIPAddressEx.ToSIPAddress(req.RequestLine.Uri);
            headers.From = InternalSIPAddressEx.ToSIPAddress(req.From);
            headers.To = InternalSIPAddressEx.ToSIPAddress(req.To);
            headers.CSeq = req.CSeq.Value;
            headers.CallID = req.CallID.Value;
            headers.Contact = req.GetContacts().FirstOrDefault();
            headers.MediaDescription = _callHelper.GetMediaDescription(req);
            headers.OptionalHeaders = CallOptionalHeaders.FromSIPMessage(req);
            headers.ExtensionHeaders = CallExtensionHeaders.FromSIPMessage(req);

            foreach (IInviteUserAgentExtension ext in _extensions)
            {
                if (ext.ProcessRequest(req, headers))
                {
                    LogManager.LogWithCode(_logger, 31502, "INVITE is handled by an invite user agent extension: " + ext.Name);
                    return;
                }
            }

            //Search in-dialog INVITE
            IBaseSIPCall call = _callHelper.GetCall(req);

            // In-Call INVITE -> reinvite
            if (call == null)
            {
                // When no call is found but a dialog ID can be computed, the INVITE names a dialog
                // this side does not hold, and it gets 481.
                DialogID dialogID = DialogID.UASCalculateFromSIPMessage(req);

                //No such dialog exists, we respond with 481.
                if (dialogID == null)
                {
                    //It is an initial invite only if there is no call (and dialog is null),
                    //but this call hasn't been created yet.
                    PendingDialogID pendingDialog = PendingDialogID.CalculateFromSIPMessage(req);

                    // If a call is already pending under this pending dialog ID, the INVITE is not
                    // treated as new. It falls through to 481 with a null dialog ID.
                    if (_callContainer.TryGetPendingCall(pendingDialog) == null)
                    {
                        ProcessIncomingCall(req, headers);
                        return;
                    }
                }

                SendCallDoesNotExist(req, dialogID);
                return;
            }

            ISIPInviteReceiver recv = call.GetManager<ISIPInviteReceiver>();

            if (recv == null)
            {
                // A call without an invite receiver drops the request after logging, and no
                // response is sent here.
                LogManager.LogWithCode(_logger, 31514);
                return;
            }

            recv.OnInviteReceived(headers, true);
        }

        private void ProcessIncomingCall(Request req, InviteHeaders headers)
        {
            LogManager.LogWithCode(_logger, 31503, req.CallID.Value,req.CSeq.Value);

            PendingDialogID pendingDialog = PendingDialogID.CalculateFromSIPMessage(req);

            if (pendingDialog == null)
            {
                SendBadRequest(req);
                return;
            }

            //Search if nobody responding (only dialog-creating requests are handled)
            IUserAgentInstance ua = _uaContainer.Get(req);
            // The owner is picked by matching the request against the registered user agent
            // instances. When none matches, the INVITE gets 404 Not Found.
            if (ua == null)
            {
                Response msg = _messageFactory.GenerateResponse(req, ResponseCode.NotFound, true);
                UserAgent.TransmitMessage(msg);
                return;
            }

            #region Notify listeners about the INVITE

            //INVITE was sent by someone else, therefore we are the callee.
            SIPCallBasicInfo basicInfo = new SIPCallBasicInfo();
            basicInfo.IsIncoming = true;
            basicInfo.CallID = req.CallID.Value;
            basicInfo.Owner = ua;

            // The to-tag is generated before anyone answers, so the DialogID handed to listeners
            // already holds its local tag next to the pending dialog's Call-ID and tag.
            string toTag = _idGenerator.CreateToTag();
            DialogID dialogID = new DialogID(pendingDialog.CallID, pendingDialog.Tag, toTag);

            IncomingInviteArgs args = new IncomingInviteArgs()
            {
                Headers = headers,
                BasicInfo = basicInfo,
                PendingDialogID = pendingDialog,
                DialogID = dialogID,
                WWWAuthHeader = req.GetHeader(HeaderType.Authorization) as Authorization,
                ProxyAuthHeader = req.GetHeader(HeaderType.ProxyAuthorization) as ProxyAuthorization
            };
            OnIncomingCall(args);

            #endregion
        }

        /// <summary>
        /// The extension gets the UserAgent value current at registration, and a later change does
        /// not reach it, so UserAgent has to be set first.
        /// </summary>
        public void RegisterInviteUserAgentExtension(IInviteUserAgentExtension ext)
        {
            _extensions.Add(ext);
            ext.UserAgent = UserAgent;
        }

        private void SendCallDoesNotExist(Request req, DialogID dialogID)
        {
            Response msg = _messageFactory.GenerateResponse(req, ResponseCode.CallLegOrTransactionDoesNotExist, dialogID);
            UserAgent.TransmitMessage(msg);
        }

        private void SendBadRequest(Request req)
        {
            Response msg = _messageFactory.GenerateResponse(req, ResponseCode.BadRequest, true);
            UserAgent.TransmitMessage(msg);
        }


        /// <summary>
        /// With no subscriber the event is skipped, and this class sends no response to the new
        /// INVITE.
        /// </summary>
        private void OnIncomingCall(IncomingInviteArgs args)
        {
            if (IncomingCallReceived != null)
            {
                IncomingCallReceived(this, args);
            }
        }
    }
}
