/*
 * Sends a re-INVITE on a call already in progress and registers itself, so responses to it are
 * routed back through the base InviteSenderTask handling.
 */
using Ozeki.Media;
using System;using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class ReInviteSenderTask : InviteSenderTask
    {
        public ReInviteSenderTask(IInternalSIPCall args, ISIPInviteManager inviteManager, InviteArgs invite, SIPCall call)
            : base(args, inviteManager, invite, call)
        {
        }

        protected override bool OnStart()
        {
            InviteArgs args = InviteArgs;

            LogManager.LogWithCode(Logger, 70033, "Sending re-INVITE. CSeq:" + args.CSeq + ", UserID:" + args.UserID);
            
            // A re-INVITE needs an established call; in any other state the task finishes at once
            // and reports failure.
            if (!CallStateEx.IsInCall(SIPCall.CallState))
            {
                LogManager.LogWithCode(Logger, 70033, "Sending re-INVITE failed. Call is in invalid state. CallState:" + SIPCall.CallState.ToString());
                OnFinished();
                return false;
            }

            var owner = SIPCall.BasicInfo.Owner;
            var requestURI = owner.GetRequestURI(args.DialInfo);
            // Unlike the initial INVITE, headers are cloned from the arguments rather than
            // converted, and no new Contact is set here.
            var headers = owner.OutboundCallHeaderMapper.CloneInviteArgs(args, requestURI);
            headers.MediaDescription = FilterMediaDescription(args.MediaDescription);

            bool sendingFailed = false;

            lock (Call.Sync)
            {
                // Create INVITE request
                Request request = InviteSenderUA.SendReInvite(SIPCall, headers);

                if (request != null)
                {
                    Invite = request;

                    // Now add the task to the request container
                    CallRequestTaskID requestId = new CallRequestTaskID("INVITE", request.CSeq.Value, request.CallID.Value, true);
                    // Registered with send set to true, the key
                    // ScheduledInviteManager.OnResponseReceived uses to find this task for
                    // incoming responses.
                    SIPCall.SIPRequestContainer.Add(requestId, this);

                    // The offer/answer state is created only after a successful send, under the
                    // same lock as the registration.
                    OfferAnswerState = new IncomingInviteOfferAnswerState();
                    OfferAnswerState.Invite(args.MediaDescription, SIPCall.CallState);
                }
                else
                {
                    LogManager.LogWithCode(Logger, 70033, "Sending re-INVITE failed. No request created. CSeq:" + args.CSeq);
                    sendingFailed = true;
                }
            }

            if (sendingFailed)
            {
                // OnFinished runs after the lock is released.
                OnFinished();
                return false;
            }

            return true;
        }
    }
}
