/*
 * Handles the responses to a locally sent INVITE and completes the exchange with an ACK.
 * OnResponseReceived first drops stale responses by CSeq and passes any SDP to the offer/answer
 * state. It then routes by status class: a 2xx goes to OKReceived and SendACK, a 3xx goes to
 * redirection, and anything else goes to UpdateCallState. SendACK clears OfferAnswerState and
 * calls OnFinished, which ends the task. Init must run before CreateInitialInviteArgs, because
 * that method reads the CallID and CSeq from RequestID.
 */
using Ozeki.Common;
using System;

namespace Ozeki.VoIP
{
    public abstract class LocalInviteSenderTask : AbstractLocalInviteManager
    {
        protected LocalInviteSenderTask(IInternalLocalCall call, IByeManager byeUA, SessionInviteManager session)
            : base(call, byeUA, session)
        {

        }

        /// <summary>
        /// Starts from the call's own dial info, then replaces the dialed target with the given
        /// string and SIP address.
        /// </summary>
        protected InviteArgs CreateInitialInviteArgs(string to, SIPAddress toAddress)
        {
            var result = new InviteArgs(Call.Owner.ExtensionID);
            result.DialInfo = ExDialInfo.ToInternalDialInfo(Call.DialParams.DialInfo);
            result.DialInfo.Dialed = to;
            result.DialInfo.SIPDialed = toAddress;
            result.CallID = RequestID.CallID;
            result.CSeq = RequestID.CSeq;
            result.MediaDescription = Call.MediaSession.LocalMediaDescription;
            return result;
        }

        private void CallIsBeingForwardedResponseReceived(InviteResponseArgs args)
        {
            Call.OnForwarding(args.Details.DiversionInfo);
        }

        /// <summary>
        /// A 3xx without a Contact is turned into a 400 and passed to the call state update, so
        /// it ends as a failure, not a redirect.
        /// </summary>
        private void RedirectionResponseReceived(InviteResponseArgs e)
        {
            var redirectTarget = e.Contact;
            if (redirectTarget == null)
            {
                var badResponse = new InviteResponseArgs(Call.Owner.ExtensionID, 400);
                badResponse.CallID = e.CallID;
                badResponse.CSeq = e.CSeq;
                UpdateCallState(badResponse, true);
                return;
            }
            // The state is set before the ended check, so if the state change ends the call, the
            // redirect is not reported and OnFinished is not reached here.
            Call.CallStateManager.SetState(CallState.Forwarding, e.StatusCode, string.Format("Forwarding to {0}@{1}", redirectTarget.UserName, redirectTarget.Address), true);
            if (CallStateEx.IsCallEnded(Call.CallState))
            {
                return;
            }
            Call.OnRedirected(e.Details.RedirectionInfo);
            OnFinished();
        }

        protected override void OnResponseReceived(InviteResponseArgs args)
        {
            LogManager.LogWithCode(Call.Logger, 70033, string.Format("Received response. StatusCode:{0}, CSeq:{1}, User:{2}", args.StatusCode, args.CSeq, args.UserID));
            bool isProv = args.IsProvisional();
            // Stale or repeated final responses return here before any SDP or state handling runs.
            if (!CheckLocalCSeq(args.CSeq, isProv))
            {
                return;
            }
            // If the INVITE carried an offer, this SDP is the remote answer. If the INVITE was
            // sent without SDP, this SDP is the remote offer, and the local answer then goes out
            // in the ACK.
            if (args.MediaDescription != null && OfferAnswerState != null)
            {
                var hold = OfferAnswerState.Response(args.StatusCode, args.MediaDescription);
                if (hold != null)
                {
                    Call.CallStateManager.SetState(hold.CallState, args.StatusCode, hold.ReasonPhrase, false);
                }
                if(OfferAnswerState.InviteMediaDescription != null)
                {
                    ReceiveRemoteAnswer(args.MediaDescription, args.Details);
                }
                else
                {
                    ReceiveRemoteOffer(args.MediaDescription, args.UserSIPInfo);
                }
            }
            // A 181 is provisional, so after forwarding is reported it still falls through to
            // UpdateCallState below.
            if (args.StatusCode == 181)
            {
                CallIsBeingForwardedResponseReceived(args);
            }
            if (args.StatusCode >= 200 && args.StatusCode < 300)
            {
                OKReceived(args);
                return;
            }
            if (args.StatusCode >= 300 && args.StatusCode < 400)
            {
                RedirectionResponseReceived(args);
                return;
            }
            UpdateCallState(args, true);
        }

        private void OKReceived(InviteResponseArgs args)
        {
            var ack = new AckArgs() { CSeq = args.CSeq, CallID = Call.CallID };
            // If the INVITE had no SDP, the local description travels in the ACK as the answer to
            // the offer in this 2xx.
            if(OfferAnswerState.InviteMediaDescription == null)
            {
                ack.MediaDescription = Call.MediaSession.LocalMediaDescription;
            }
            // A 2xx without SDP is still acknowledged, and then the call is failed and a BYE is
            // sent.
            if (args.MediaDescription == null)
            {
                InvalidSDPMessageReceived(args);
                return;
            }
            Call.DtmfManager.UpdatePreferredSignallingMode(args.Details.AllowedMethods);
            SendACK(ack);
            Call.CallStateManager.OnCallStateChanged();
        }

        public bool SendACK(AckArgs args)
        {
            LogManager.LogWithCode(Call.Logger, 70033, "ACK received. CSeq:" + args.CSeq.ToString());
            // Returns false when no offer/answer exchange is pending, for example on a second ACK,
            // because the first call clears the state.
            if(OfferAnswerState == null)
            {
                return false;
            }
            var changeState = false;
            var state = OfferAnswerState.ACK(args.MediaDescription);
            if (state != null)
            {
                Call.CallStateManager.SetState(state.CallState, 200, state.ReasonPhrase, false);
                changeState = true;
            }
            // The exchange is cleared before the session is notified, so any later response on
            // this task passes no SDP to the offer/answer state.
            OfferAnswerState = null;
            Session.OnAckReceived(args);
            if (changeState)
            {
                Call.CallStateManager.OnCallStateChanged();
            }
            OnFinished();
            return true;
        }

        /// <summary>
        /// CSeq 0 always passes, and a provisional response passes while the call is not yet
        /// Answered. Otherwise, if CheckedLocalCSeq is 5, a response with CSeq 5 or 4 is rejected,
        /// and CSeq 6 is accepted and stored as the new mark.
        /// </summary>
        private bool CheckLocalCSeq(int cSeq, bool provisional)
        {
            if (cSeq == 0)
            {
                return true;
            }
            if (provisional && Call.CallState < CallState.Answered)
            {
                return true;
            }
            if (Call.CheckedLocalCSeq >= cSeq)
            {
                return false;
            }
            Call.CheckedLocalCSeq = cSeq;
            return true;
        }

        protected void InvalidSDPMessageReceived(InviteResponseArgs okArgs)
        {
            LogManager.LogWithCode(Call.Logger, 70030, "OK");
            var ack = new AckArgs() { CSeq = okArgs.CSeq, CallID = Call.CallID };
            SendACK(ack);
            // The error is set only after the ACK, so the server's INVITE transaction is completed
            // before the call is ended with a BYE.
            Call.CallStateManager.SetCallError(CallError.NotAcceptableHere, 200, "Message contained no SDP", true);
            ByeUA.SendBye();
        }

        /// <summary>
        /// Can be called more than once: the first call takes the next CSeq from the call's
        /// sequencer, and later calls return the same ID without using up another number.
        /// </summary>
        public override CallRequestTaskID Init()
        {
            if(RequestID != null)
            {
                return RequestID;
            }
            RequestID = new CallRequestTaskID(Type, Call.CSequencer.GetNextCSeq(), Call.CallID, true);
            return RequestID;
        }
    }
}
