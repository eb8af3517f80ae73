/*
 * Runs one outgoing INVITE transaction as a scheduled call request task. Init registers the task
 * under an ID made from the INVITE's CSeq and Call-ID. Responses then pass a CSeq freshness check,
 * update media and call state, and are raised to the invite manager. An ACK request from the call
 * makes the task send the ACK once, store it and finish. After that, every later response or ACK
 * request only resends the stored ACK.
 */
using System;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Subclasses supply the concrete INVITE sending. The shared ACK property marks the transaction
    /// as acknowledged.
    /// </summary>
    internal abstract class InviteSenderTask : AbstractInviteManager
    {
        public Request Invite { get; set; }
        protected Request ACK { get; set; }

        protected IAckSenderUA AckSenderUA { get; private set; }
        protected InviteArgs InviteArgs { get; private set; }
        protected SIPCall SIPCall { get; private set; }

        /// <summary>
        /// The task keeps its own clone of the invite arguments, so the ID and the CSeq/Call-ID
        /// restored on responses come from that clone.
        /// </summary>
        protected InviteSenderTask(IInternalSIPCall args, ISIPInviteManager inviteManager, InviteArgs invite, SIPCall call)
            : base(args, inviteManager)
        {
            SIPCall = call;
            AckSenderUA = args.DependencyContainer.Resolve<IAckSenderUA>();
            InviteArgs = invite.Clone();
        }

        public override CallRequestTaskID Init()
        {
            // The final true flag matches the IDs that ScheduledInviteManager builds when it
            // routes responses and outgoing ACKs to a task.
            RequestID = new CallRequestTaskID("INVITE", InviteArgs.CSeq, InviteArgs.CallID, true);
            return RequestID;
        }

        public override void OnResponseReceived(ICallResponse response)
        {
            var args = response as InviteResponseArgs;
            if (args == null)
                return;

            LogManager.LogWithCode(Logger, 70033, String.Format("Response received. StatusCode:{0}, CSeq:{1}", args.StatusCode, args.CSeq));

            // Send stored ACK, if available: a retransmitted final response of this INVITE is
            // acknowledged again before the CSeq check would drop it as stale.
            if (ACK != null)
            {
                LogManager.LogWithCode(Logger, 70033, "Sending stored ACK for received response. CSeq:" + args.CSeq);
                InviteSenderUA.SendSIPMessage(ACK);

                return;
            }

            // For example, with LastUACCSeq 5: a provisional response with CSeq 5 passes, a final
            // one with CSeq 5 is dropped, and a final one with CSeq 6 passes and raises
            // LastUACCSeq to 6.
            if (!UpdateLastUACCSeq(args.CSeq, args.IsProvisional()))
            {
                LogManager.LogWithCode(Logger, 70033, String.Format("Dropping received response, old CSeq. StatusCode:{0}, CSeq:{1}", args.StatusCode, args.CSeq));
                return;
            }

            // Media and call state are updated before the manager's event is raised. The
            // call-state-changed notification fires only after that event.
            Call.UpdateMediaDescription(args.MediaDescription);

            // Update call state
            var stateChanged = UpdateCallStateForResponse(args);

            // Before calling response event, store original CallId and CSeq as server might send wrong values in the response
            args.CSeq = InviteArgs.CSeq;
            args.CallID = InviteArgs.CallID;

            // The status code is cast straight to RedirectionType, together with the response's
            // Contact.
            if (args.IsRedirection())
            {
                args.Details.RedirectionInfo = new RedirectionInfo((RedirectionType) args.StatusCode, args.Contact);
            }

            ((ISIPInviteManager) InviteManager).OnInviteResponseReceived(args);

            if (stateChanged)
                Call.CallStateManager.OnCallStateChanged();
        }

        /// <summary>Called only for outgoing SIP calls.</summary>
        public override void OnRequestReceived(ICallRequestArgs args)
        {
            var ackArgs = args as AckArgs;
            if (ackArgs == null)
                return;

            bool stateChanged = false;

            LogManager.LogWithCode(Logger, 70033, "Sending ACK. CSeq:" + args.CSeq);

            // Send recorded ACK if available
            if (ACK != null)
            {
                LogManager.LogWithCode(Logger, 70033, "Sending stored ACK. CSeq:" + args.CSeq);

                InviteSenderUA.SendSIPMessage(ACK);
                return;
            }

            var mediaDescription = FilterMediaDescription(ackArgs.MediaDescription);
            // The ACK is sent for the stored INVITE within the call's dialog, with the filtered
            // media description.
            Request request = AckSenderUA.SendACK(Invite, Call.DialogID, mediaDescription);

            if (request == null)
            {
                LogManager.LogWithCode(Logger, 70033, "Sending ACK failed. No request created. CSeq:" + args.CSeq);
                return;
            }

            // The ACK is stored before the offer/answer step, so a repeated ACK request resends it
            // instead of building a new one.
            ACK = request;

            var result = OfferAnswerState.ACK(ackArgs.MediaDescription);

            if (result != null)
            {
                Call.CallStateManager.SetState(result.CallState, 200, result.ReasonPhrase);
                stateChanged = true;
            }

            if (stateChanged)
                Call.CallStateManager.OnCallStateChanged();

            // Ends the task, which lets the scheduler start the next queued request.
            OnFinished();
        }

        /// <summary>
        /// Returns whether a response with this CSeq should be processed. It also advances the
        /// manager's shared LastUACCSeq when a newer CSeq arrives.
        /// </summary>
        private bool UpdateLastUACCSeq(int cSeq, bool provisional)
        {
            if (InviteManager.LastUACCSeq <= cSeq & provisional)
            {
                // Always accept provisional responses received after final ones
                return true;
            }

            if (InviteManager.LastUACCSeq >= cSeq)
            {
                return false;
            }

            InviteManager.LastUACCSeq = cSeq;
            return true;
        }
    }
}
