/*
 * Handles one incoming INVITE, initial or re-INVITE, as a scheduled call request task. OnStart
 * filters stale CSeq values, records the remote offer and raises the manager's event, and the task
 * then stays open. The application's answer comes through ScheduledInviteManager.SendResponse into
 * SendResponse here. A 2xx is retransmitted until the matching ACK arrives through the manager's
 * OnAckReceived; handling that ACK stops the retransmission, applies the ACK's SDP and finishes
 * the task.
 */
using System;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class InviteReceiverTask : AbstractInviteManager
    {
        private InviteArgs _inviteArgs;
        private SIPCall _call;

        /// <summary>
        /// Set by the manager: false for the call's first INVITE, true for a re-INVITE within it.
        /// </summary>
        private bool _reInvite;
        /// <summary>
        /// Guards against handling the same ACK twice once its CSeq has matched.
        /// </summary>
        private bool _ackReceived;

        public InviteReceiverTask(IInternalSIPCall args, ISIPInviteManager inviteManager, InviteArgs inviteArgs, SIPCall call, bool reInvite)
            : base(args, inviteManager)
        {
            _inviteArgs = inviteArgs;
            _call = call;
            _reInvite = reInvite;
        }

        public override CallRequestTaskID Init()
        {
            // Keyed with send set to false, the key ScheduledInviteManager builds for its
            // SendResponse and OnAckReceived lookups.
            RequestID = new CallRequestTaskID("INVITE", _inviteArgs.CSeq, _inviteArgs.CallID, false);
            return RequestID;
        }

        protected override bool OnStart()
        {
            var args = _inviteArgs;

            LogManager.LogWithCode(Logger, 70033, "INVITE received. CSeq:" + args.CSeq);

            // An INVITE whose CSeq is not above the last accepted one ends the task here without
            // raising any event.
            if (!UpdateLastUASCSeq(args.CSeq))
            {
                LogManager.LogWithCode(Logger, 70033, "Dropping received INVITE, old CSeq. CSeq:" + args.CSeq);

                OnFinished();
                return false;
            }

            // Notify only INVITE, if it's not re-Invite
            // Wait until ACK is received to finish call initialization
            if (!_reInvite)
            {
                // Start answering the call, change state to initiating
                if (this.Call.CallState == CallState.Created)
                {
                    // Only the initial INVITE of a call still in Created moves it to Setup;
                    // re-INVITEs leave the state as it is.
                    this.Call.CallStateManager.SetState(CallState.Setup, 0, "Calling", true);
                }
            }

            Call.UpdateMediaDescription(args.MediaDescription);

            OfferAnswerState = new OutgoingInviteOfferAnswerState();
            // The received SDP is passed in as the INVITE's description before any response or ACK
            // is given to the offer/answer state.
            OfferAnswerState.Invite(args.MediaDescription, Call.CallState);

            if (_reInvite)
                InviteManager.OnRequestReceived(args);
            else
                InviteManager.OnInitialInviteReceived(args);

            return true;
        }

        public override void OnResponseReceived(ICallResponse response)
        {
            var args = response as InviteResponseArgs;

            if (args == null)
                return;

            SendResponse(args);
        }

        /// <summary>Sends response.</summary>
        public bool SendResponse(InviteResponseArgs args)
        {
            LogManager.LogWithCode(Logger, 70033, String.Format("Sending response. StatusCode:{0}, CSeq:{1}, User:{2}", args.StatusCode, args.CSeq, args.UserID));

            // Create SDP
            args.MediaDescription = FilterMediaDescription(args.MediaDescription);

            // Create Contact
            args.Contact = Call.CreateLocalContact(args.UserID);

            // For a redirecting answer the Contact is replaced: a full target SIP address is used
            // as is; otherwise a bare target is combined with the owner's identity address.
            var redirectionInfo = args.Details.RedirectionInfo;
            if(redirectionInfo != null)
            {
                if (redirectionInfo.TargetSIPAddress != null)
                {
                    args.Contact = redirectionInfo.TargetSIPAddress;
                }
                else if (redirectionInfo.Target != null)
                {
                    args.Contact = new SIPAddress(redirectionInfo.Target, Call.BasicInfo.Owner.InstanceInfo.Identity.Address);
                }
            }

            // Update call state, but do not change
            var stateChanged = UpdateCallStateForResponse(args);

            // Send response
            var response = InviteSenderUA.SendResponse(_call, args);

            if (response == null)
            {
                LogManager.LogWithCode(Logger, 70033, "Sending response failed. StatusCode:" + args.StatusCode);

                return false;
            }

            if (SIPMessageUtils.IsMessage2xx(response))
            {
                // Resend 2xx until ACK is not received (UAS)
                InviteManager.ResponseRetransmitter.Start(response);
            }

            if (stateChanged)
                Call.CallStateManager.OnCallStateChanged();

            return true;
        }

        /// <summary>Called only for incoming SIP calls.</summary>
        public override void OnRequestReceived(ICallRequestArgs args)
        {
            var ackArgs = args as AckArgs;

            if (ackArgs == null)
                return;

            bool stateChanged = false;

            LogManager.LogWithCode(Logger, 70033, "ACK received. CSeq:" + args.CSeq);

            // The ACK must carry the CSeq of the last accepted INVITE; for example, after INVITEs
            // with CSeq 1 and 2, an ACK with CSeq 1 is dropped.
            if (InviteManager.LastUASCSeq != args.CSeq)
            {
                LogManager.LogWithCode(Logger, 70033, "Dropping received ACK, old CSeq. CSeq:" + args.CSeq);
                return;
            }

            if (_ackReceived)
            {
                LogManager.LogWithCode(Logger, 70033, "Dropping received ACK. ACK already processed. CSeq:" + args.CSeq);
                return;
            }

            _ackReceived = true;

            // Stop retransmitter
            InviteManager.ResponseRetransmitter.Stop();

            Call.UpdateMediaDescription(ackArgs.MediaDescription);

            // The offer/answer state may yield a new call state from the ACK's SDP; a null result
            // leaves the state unchanged.
            var result = OfferAnswerState.ACK(ackArgs.MediaDescription);

            if (result != null)
            {
                Call.CallStateManager.SetState(result.CallState, 200, result.ReasonPhrase);
                stateChanged = true;
            }

            var managerHandler = InviteManager as ISIPInviteManager;

            managerHandler.OnAckReceived2(ackArgs);

            if (stateChanged)
                Call.CallStateManager.OnCallStateChanged();

            // Outside the stale-CSeq path in OnStart, only a processed ACK ends the receiving
            // task.
            OnFinished();
        }

        /// <summary>Omit unnecessary responses</summary>
        private bool UpdateLastUASCSeq(int cSeq)
        {
            // UAS CSeq filter: 0 is always accepted and never stored. Any other value must exceed
            // LastUASCSeq and then becomes the new one; with 5 stored, 5 is rejected and 6 is
            // accepted and stored.
            if (cSeq == 0)
            {
                return true;
            }

            if (InviteManager.LastUASCSeq >= cSeq)
            {
                return false;
            }

            InviteManager.LastUASCSeq = cSeq;
            return true;
        }
    }
}
