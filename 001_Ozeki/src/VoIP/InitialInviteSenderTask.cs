using Ozeki.Media;
using System;using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Sends the INVITE that starts an outgoing call.
    /// </summary>
    internal class InitialInviteSenderTask : InviteSenderTask
    {
        public InitialInviteSenderTask(IInternalSIPCall args, ISIPInviteManager inviteManager, InviteArgs invite, SIPCall call)
            : base(args, inviteManager, invite, call)
        {

        }

        protected override bool OnStart()
        {
            // Do not send invite out on incoming call
            if (SIPCall.BasicInfo.IsIncoming)
            {
                OnFinished();
                return false;
            }

            bool changeState = false;

            LogManager.LogWithCode(Logger, 70033, "Sending initial INVITE. CSeq:" + InviteArgs.CSeq + ", UserID:" + InviteArgs.UserID);

            // Initial INVITE starts the call, after the ACK received finish the call initialization
            if (SIPCall.CallState == CallState.Created)
            {
                // Only the first INVITE moves Initiating to Setup; later retries keep their state.
                SIPCall.CallStateManager.SetState(CallState.Setup, 0, "Calling");

                // Notify the call about new call state but outside the current lock
                changeState = true;
            }

            // Convert to headers
            InviteArgs.DialInfo = ExDialInfo.ToInternalDialInfo(SIPCall.DialInfo);
            InviteHeaders headers = ConvertInviteArgs(InviteArgs);

            if (Call.BasicInfo.Replaces != null)
                headers.ExtensionHeaders.Replaces = new ReplacesInfo(Call.BasicInfo.Replaces);

            Request request;
            // Sent and registered under the call's lock: a challenge answered at once re-keys the
            // task (OnOutgoingRequestAuthenticated, same lock) only after it is registered.
            lock (Call.Sync)
            {
                // Create INVITE request
                request = InviteSenderUA.SendInvite(SIPCall, headers);

                if (request == null)
                {
                    LogManager.LogWithCode(Logger, 70033, "Sending initial INVITE failed. No request created. CSeq:" + InviteArgs.CSeq.ToString());

                    OnFinished();
                    return false;
                }

                Invite = request;

                // Now add the task to the request container
                CallRequestTaskID requestId = new CallRequestTaskID("INVITE", request.CSeq.Value, request.CallID.Value, send: true);
                SIPCall.SIPRequestContainer.Add(requestId, this);

                // CANCEL needs this transaction ID; without it SendCancel refuses.
                SIPCall.InitialInviteTransactionID = TransactionID.GetTransactionID(request);
            }

            OfferAnswerState = new OutgoingInviteOfferAnswerState();
            OfferAnswerState.Invite(headers.MediaDescription, SIPCall.CallState);

            // Notified last, so listeners see the request already registered.
            if (changeState)
                SIPCall.CallStateManager.OnCallStateChanged();

            return true;
        }
    }
}
