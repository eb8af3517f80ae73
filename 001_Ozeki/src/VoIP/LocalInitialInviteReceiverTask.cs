/*
 * Handles an incoming initial INVITE and sends the SIP responses to it, for a call this class
 * receives rather than places. OnStart must run first: it checks that the call is incoming and in
 * Setup, records the offer and builds _incomingCallParams, which every later response is built
 * from. After that, the caller picks one outcome: answer (final or early media), a generic
 * response, reject, or redirect. Each outcome is gated by CanExecuteIncomingCallAction, and each
 * builds its reply through CreateIncomingCallResponse or SendResponseWithSDP.
 */
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    internal class LocalInitialInviteReceiverTask : LocalInviteReceiverTask
    {
        protected UserSIPInfo _otherPartyInfo;
        private bool _sendRinging;
        /// <summary>
        /// Set only by OnStart once both guards pass; CreateIncomingCallResponse reads it without a
        /// null check, so responses must not be built before a successful start.
        /// </summary>
        private LocalIncomingCallParams _incomingCallParams;

        public LocalInitialInviteReceiverTask(IInternalLocalCall call, IByeManager byeManager, SessionInviteManager session, InviteArgs args, bool sendRinging) 
            :base(call, byeManager, session, args)
        {
            _sendRinging = sendRinging;
        }

        /// <summary>
        /// Returns false and finishes the task at once for an outgoing call or for a call not in
        /// Setup. In those cases the offer is not recorded and no response is sent.
        /// </summary>
        protected override bool OnStart()
        {
            if (Call.IsIncoming == false)
            {
                OnFinished();
                return false;
            }

            InviteResponseArgs response = null;
            if (Call.CallState != CallState.Setup)
            {
                OnFinished();
                return false;
            }
            LogManager.LogWithCode(Call.Logger, 70033, string.Format("Sending initial INVITE. CSeq:{0}, UserID:{1}", InviteArgs.CSeq, InviteArgs.UserID));

            _otherPartyInfo = InviteArgs.OtherPartySIPInfo;

            _incomingCallParams = new LocalIncomingCallParams
            {
                InviteArgs = InviteArgs,
                SIPCallInfo = InviteArgs.OtherPartySIPInfo != null ? InviteArgs.OtherPartySIPInfo.Info : null
            };

            // Records the remote offer in a fresh incoming offer/answer state and stores it as the
            // session's remote description, so a later answer can be built against it.
            OfferAnswerState = new IncomingInviteOfferAnswerState();
            OfferAnswerState.Invite(InviteArgs.MediaDescription, Call.CallState);
            Call.MediaSession.RemoteMediaDescription = InviteArgs.MediaDescription;

            // Sets the state to Ringing and builds the 180 before sending it. Listeners are
            // notified only after the send.
            if (_sendRinging)
            {
                var statusCode = ResponseCodes.Ringing;
                Call.CallStateManager.SetState(CallState.Ringing, (int)statusCode, "Ringing");
                response = CreateIncomingCallResponse(statusCode);
            }

            if (_sendRinging)
            {
                SendResponse(response);
                Call.CallStateManager.OnCallStateChanged();
            }

            return true;
        }

        /// <summary>
        /// Sends the Ringing response that OnStart skipped when the task was built with sendRinging
        /// false. If ringing was already sent at start, this does nothing.
        /// </summary>
        public void EnsureRingingConsistency()
        {
            if (_sendRinging == false)
            {
                var statusCode = ResponseCodes.Ringing;
                Call.CallStateManager.SetState(CallState.Ringing, (int)statusCode, "Ringing");
                var args = CreateIncomingCallResponse(statusCode);
                SendResponse(args);
                Call.CallStateManager.OnCallStateChanged();
            }
        }

        internal bool Answer(List<MediaType> acceptedMediaTypes)
        {
            return Answer(acceptedMediaTypes, ResponseCodes.OK);
        }

        internal bool Answer(List<MediaType> acceptedMediaTypes, ResponseCodes code)
        {
            if (CanExecuteIncomingCallAction() == false)
            {
                return false;
            }

            // The action check is repeated after Call.OnAnswering. If the call can no longer take
            // an incoming-call action at that point, the answer is abandoned and false is
            // returned.
            Call.OnAnswering();

            if (CanExecuteIncomingCallAction() == false)
            {
                return false;
            }

            var acceptedMediaTypesString = string.Join(",", acceptedMediaTypes.Select(mediaType => mediaType.ToString()).ToArray());
            LogManager.LogWithCode(Call.Logger, 70002, acceptedMediaTypesString);

            Answer(_incomingCallParams.InviteArgs, code, acceptedMediaTypes);
            return true;
        }

        /// <summary>
        /// Same path as Answer, but with a provisional 183 Session Progress instead of 200 OK.
        /// </summary>
        internal bool AnswerWithEarlyMedia(List<MediaType> acceptedMediaTypes)
        {
            return Answer(acceptedMediaTypes, ResponseCodes.SessionProgress);
        }

        internal bool GenericResponse(ResponseCodes code, string reasonPhrase = null)
        {
            if (CanExecuteIncomingCallAction() == false)
            {
                return false;
            }

            var args = CreateIncomingCallResponse(code, reasonPhrase);
            // The call state is updated from the response before it is sent. The state-changed
            // notification is raised only if the send succeeds.
            UpdateCallState(args);
            var result = SendResponse(args);

            if (result)
            {
                Call.CallStateManager.OnCallStateChanged();
            }

            return result;
        }

        internal bool Reject(ResponseCodes code, string warning)
        {
            if (CanExecuteIncomingCallAction() == false)
            {
                return false;
            }

            LogManager.LogWithCode(Call.Logger, 70003, warning);

            // A null warning reaches the log and the state reason unchanged. It is replaced by
            // "User reject" only for the Warning header.
            Call.CallStateManager.SetState(CallState.Rejected, (int)code, warning);
            var args = CreateIncomingCallResponse(code);
            warning = warning ?? "User reject";
            args.Details.Warning = new WarningInfo(399, "belmetor", warning);
            SendResponse(args);

            Call.CallStateManager.OnCallStateChanged();

            return true;
        }

        internal bool Redirect(string target)
        {
            if (CanExecuteIncomingCallAction() == false)
            {
                return false;
            }

            // A null or empty target returns false and leaves the call state untouched.
            if (string.IsNullOrEmpty(target))
            {
                return false;
            }

            var statusCode = ResponseCodes.MovedTemporarily;

            Call.CallStateManager.SetState(CallState.Forwarded, (int)statusCode, "Forwarded to " + target);

            var args = CreateIncomingCallResponse(statusCode);
            args.Details.RedirectionInfo = new RedirectionInfo(RedirectionType.MovedTemporarily, target);
            SendResponse(args);

            Call.CallStateManager.OnCallStateChanged();

            return true;
        }

        protected override void SendResponseWithSDP(InviteArgs args, ResponseCodes code)
        {
            var response = CreateResponse(args, code);
            response.MediaDescription = Call.MediaSession.LocalMediaDescription;

            SIPAddress localContact = null;

            // If the task never started, the response keeps whatever Contact CreateResponse gave
            // it. Once started, Contact is overwritten, with null when there is no SIP call info.
            if (_incomingCallParams != null)
            {
                if (_incomingCallParams.SIPCallInfo != null)
                {
                    var ep = _incomingCallParams.SIPCallInfo.TransportInfo.LocalEndPoint;
                    localContact = new SIPAddress(Call.Owner.ExtensionID, string.Format("{0}:{1}", ep.Address, ep.Port));
                }
                response.Contact = localContact;
            }

            SendResponse(response);
        }


        private InviteResponseArgs CreateIncomingCallResponse(ResponseCodes statusCode, string reasonPhrase = null, MediaDescription desc = null)
        {
            SIPAddress localContact = null;
            if (_incomingCallParams.SIPCallInfo != null)
            {
                var ep = _incomingCallParams.SIPCallInfo.TransportInfo.LocalEndPoint;
                localContact = new SIPAddress(Call.Owner.ExtensionID, string.Format("{0}:{1}", ep.Address, ep.Port));
            }

            var response = new InviteResponseArgs(Call.Owner.ExtensionID, statusCode, null)
            {
                CSeq = _incomingCallParams.InviteArgs.CSeq,
                CallID = _incomingCallParams.InviteArgs.CallID,
                MediaDescription = desc,
                Contact = localContact
            };

            // An explicit reasonPhrase wins. Otherwise the call maps the status code, falling back
            // to the phrase the constructor set.
            response.ReasonPhrase = reasonPhrase ?? Call.GetReasonPhrase((int)statusCode, response.ReasonPhrase);
            return response;
        }
    }
}
