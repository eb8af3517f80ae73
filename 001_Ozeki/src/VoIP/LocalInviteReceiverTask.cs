/*
 * Base for tasks that answer an INVITE received on the call. Each task is keyed by the INVITE's
 * CSeq and Call-ID and finishes when the matching ACK arrives. Responses go through SendResponse,
 * which updates the offer/answer and call state and raises the session's InviteResponseReceived
 * event. Answer either makes an SDP offer, when the INVITE had none, or answers the remote offer,
 * sending 488 when no usable media remains. OfferAnswerState must be set by the derived OnStart
 * before any response is sent.
 */
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Handles incoming invite from OtherParty and sends back responses
    /// </summary>
    internal abstract class LocalInviteReceiverTask : AbstractLocalInviteManager
    {
        protected LocalInviteReceiverTask(IInternalLocalCall call, IByeManager byeManager, SessionInviteManager session, InviteArgs inviteArgs):
            base(call, byeManager, session)
        {
            InviteArgs = inviteArgs;
        }

        protected InviteArgs InviteArgs { get; private set; }

        public override CallRequestTaskID Init()
        {
            // The false flag marks a task for a received request;
            // ScheduledLocalInviteManager.OnAckReceived looks ACKs up with the same flag.
            RequestID = new CallRequestTaskID(Type, InviteArgs.CSeq, InviteArgs.CallID, false);
            return RequestID;
        }

        public override void OnRequestReceived(ICallRequestArgs request)
        {
            // Only an ACK is acted on; any other request routed here is ignored.
            var args = request as AckArgs;

            if (args == null)
                return;

            OnAckReceived(args);
        }

        protected bool CanAcceptInvite()
        {
            if (Call.MediaSession == null)
            {
                return false;
            }

            // When NewNegotiation is a supported media type, the invite is accepted outright.
            // Otherwise at least one local channel needs a nonzero port, since port 0 marks a
            // refused SDP stream. Example: audio and video both at port 0 give false.
            if (Call.InternalMediaManager.SupportedMediaTypes.Contains(MediaType.NewNegotiation))
            {
                return true;
            }

            return Call.MediaSession.LocalMediaDescription.MediaChannels.Any(channels => channels.Port != 0);
        }

        protected bool CanExecuteIncomingCallAction()
        {
            if (!Call.IsIncoming)
            {
                return false;
            }
            if (!CallStateEx.IsInSetupCall(Call.CallState) && !CallStateEx.IsRinging(Call.CallState))
            {
                return false;
            }
            return true;
        }

        public bool SendResponse(InviteResponseArgs e)
        {
            LogManager.LogWithCode(Call.Logger, 70033, $"Response received. StatusCode:{e.StatusCode}, CSeq:{e.CSeq}");

            var changed = false;
            // A non-null result means the response changed the hold state, and the call state is
            // then set unless a transfer is under way; otherwise UpdateCallState decides.
            HoldStateParams args = OfferAnswerState.Response(e.StatusCode, e.MediaDescription);
            if (args != null)
            {
                if (IsTransferring() == false)
                {
                    Call.CallStateManager.SetState(args.CallState, e.StatusCode, args.ReasonPhrase);
                    changed = true;
                }
            }
            else
            {
                changed = UpdateCallState(e);
            }

            // The session event fires before OnCallStateChanged, so its handlers run ahead of the
            // state-change listeners.
            Session.OnResponseReceived(e);

            if (changed)
            {
                Call.CallStateManager.OnCallStateChanged();
            }

            return true;
        }

        protected void Answer(InviteArgs args, ResponseCodes code, List<MediaType> acceptedMediaTypes = null)
        {
            // With no SDP in the INVITE, the local side must offer in this response and expects
            // the answer in the ACK.
            if (args.MediaDescription == null)
            {
                SendOKWithMediaOffer(acceptedMediaTypes, args, code);
                return;
            }

            SendOKWithMediaAnswer(acceptedMediaTypes, args, code);
        }

        private void SendOKWithMediaOffer(IEnumerable<MediaType> acceptedMediaTypes, InviteArgs args, ResponseCodes code)
        {
            var vals = UpdateNetworkParams(args.MediaDescription, args.OtherPartySIPInfo);

            var ip = vals.Item1;
            var configuration = vals.Item2;
            
            var protocol = GetMediaProtocol();
            Call.MediaSession.LocalOffer(ip, acceptedMediaTypes, protocol, configuration);
            SendResponseWithSDP(args, code);
        }

        private void SendOKWithMediaAnswer(List<MediaType> acceptedMediaTypes, InviteArgs args, ResponseCodes code)
        {
            // The remote offer is applied, narrowed to the accepted media types and pushed to the
            // media manager before CanAcceptInvite inspects the resulting local description.
            ReceiveRemoteOffer(args.MediaDescription, args.OtherPartySIPInfo);
            Call.MediaSession.RemoteOfferSetAcceptedChannels(acceptedMediaTypes);
            Call.InternalMediaManager.ModifyMediaSession(Call.MediaSession.RemoteMediaDescription, null, true);
            if (CanAcceptInvite())
            {
                SendResponseWithSDP(args, code);
            }
            else
            {
                var reason = "No common codecs in SDP";
                var protocol = GetMediaProtocol();
                // The reason becomes "SRTP policy reject" only when the local protocol is RTP/SAVP
                // and the first remote channel uses another protocol; any other failure keeps the
                // codec reason.
                if (protocol == MediaProtocol.RTP_SAVP && args.MediaDescription != null)
                {
                    var media = args.MediaDescription.MediaChannels.FirstOrDefault();
                    if (media != null && media.MediaProtocol != protocol)
                    {
                        reason = "SRTP policy reject";
                    }
                }
                var notAcceptable = ResponseCodes.NotAcceptableHere;
                // The call error is set first, and OnCallStateChanged is raised only after the 488
                // has gone through SendResponse.
                Call.CallStateManager.SetCallError(CallError.NotAcceptableHere, (int) notAcceptable, reason);
                var notAcceptableHereArgs = CreateResponse(args, notAcceptable);
                notAcceptableHereArgs.Details.Warning = new WarningInfo(399, "belmetor", reason);

                SendResponse(notAcceptableHereArgs);
                Call.CallStateManager.OnCallStateChanged();

            }
        }

        protected virtual void SendResponseWithSDP(InviteArgs args, ResponseCodes code)
        {
            var response = CreateResponse(args, code);
            response.MediaDescription = Call.MediaSession.LocalMediaDescription;
            SendResponse(response);
        }

        private void OnAckReceived(AckArgs args)
        {
            bool changed = false;

            LogManager.LogWithCode(Call.Logger, 70033, "Sending ACK. CSeq:" + args.CSeq);

            // An ACK carries SDP when this side offered in its response; that answer is applied
            // before the offer/answer state is closed.
            if (args.MediaDescription != null)
            {
                ReceiveRemoteAnswer(args.MediaDescription, args.Details);
            }

            HoldStateParams stateArgs = OfferAnswerState.ACK(args.MediaDescription);
            if (stateArgs != null && IsTransferring() == false)
            {
                Call.CallStateManager.SetState(stateArgs.CallState, (int)ResponseCodes.OK, stateArgs.ReasonPhrase);
                changed = true;
            }

            // Cleared once the ACK ends the exchange, after which OnFinished ends the task.
            OfferAnswerState = null;

            if (changed)
            {
                Call.CallStateManager.OnCallStateChanged();
            }

            OnFinished();
        }

        protected InviteResponseArgs CreateResponse(InviteArgs reqArgs, ResponseCodes statusCode)
        {
            // Copying CSeq and Call-ID ties the response to the request it answers.
            return new InviteResponseArgs(Call.Owner.ExtensionID, statusCode, null)
            {
                CSeq = reqArgs.CSeq,
                CallID = reqArgs.CallID
            };
        }
    }
}
