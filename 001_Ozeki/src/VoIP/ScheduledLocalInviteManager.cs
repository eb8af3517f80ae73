/*
 * Runs a call's INVITE exchanges through the call's request scheduler. Outgoing operations
 * (initial call, hold, unhold, toggle hold, re-INVITE, media change, REFER) become tasks that are
 * enqueued under Call.Sync and then started with TryStartNextRequest outside the lock. The paired
 * SessionInviteManager calls back into this class. It turns an incoming INVITE into a receiver
 * task and routes responses and ACKs to the task registered in Call.RequestContainer for that CSeq
 * and Call-ID. The scheduler's NextRequest event tracks the running INVITE task, so messages
 * missing those fields can still be matched.
 */
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    internal class ScheduledLocalInviteManager : BaseLocalCallManager, ILocalInviteManager, ILocalInviteReceiverTask, IAckReceiver
    {
        private readonly IByeManager _byeUA;
        private SessionInviteManager _session;
        /// <summary>
        /// Set when the initial INVITE arrives. Answer, AnswerWithEarlyMedia, SendGenericResponse,
        /// Reject and Redirect return false before then, and EnsureRinging does nothing.
        /// </summary>
        private LocalInitialInviteReceiverTask _initialInviteReceiver;
        private readonly bool _sendRinging;
        /// <summary>
        /// The INVITE task the scheduler last moved to, or null when that task has another type; it
        /// supplies a missing Call-ID or a zero CSeq.
        /// </summary>
        private ICallRequestTask _currentRequest;

        public ScheduledLocalInviteManager(IInternalLocalCall call, bool sendRinging, IByeManager byeUA)
            : base(call)
        {
            _byeUA = byeUA;
            // The session gets this object as both receiver and ACK receiver, so its Send calls
            // come back here; Session exposes the same instance.
            _session = new SessionInviteManager(this, this);
            Session = _session;
            _sendRinging = sendRinging;

            // Stays subscribed for the life of the manager and is removed in Close.
            Call.CallRequestScheduler.NextRequest += CallRequestScheduler_NextRequest;
        }

        /// <summary>
        /// Returns the invite manager instance
        /// </summary>
        public IInviteManager Session { get; private set; }

        /// <summary>
        /// Starts outgoing call
        /// </summary>
        /// <param name="localOffer">false: remote offer, true: local offer</param>
        public bool Start(bool localOffer)
        {
            // The enqueue happens under Call.Sync, but the start attempt waits until the lock is
            // released; the other task-queuing methods follow the same pattern.
            lock (Call.Sync)
            {
                var task = new LocalInitialInviteSenderTask(Call, _byeUA, _session, localOffer);
                Call.CallRequestScheduler.EnqueueRequest(task);
            }

            return Call.CallRequestScheduler.TryStartNextRequest();
        }

        public bool Answer(List<MediaType> acceptedChannels)
        {
            // With no initial INVITE received yet there is nothing to answer, so false is
            // returned.
            if (_initialInviteReceiver == null)
                return false;

            return _initialInviteReceiver.Answer(acceptedChannels);
        }

        public bool AnswerWithEarlyMedia(List<MediaType> acceptedChannels)
        {
            if (_initialInviteReceiver == null)
                return false;

            return _initialInviteReceiver.AnswerWithEarlyMedia(acceptedChannels);
        }

        public bool SendGenericResponse(ResponseCodes responseCode, string reasonPhrase = null)
        {
            if (_initialInviteReceiver == null)
                return false;

            return _initialInviteReceiver.GenericResponse(responseCode, reasonPhrase);
        }

        public bool Reject(ResponseCodes responseCodes, string reason)
        {
            if (_initialInviteReceiver == null)
                return false;

            return _initialInviteReceiver.Reject(responseCodes, reason);
        }

        public bool Redirect(string target)
        {
            if (_initialInviteReceiver == null)
                return false;

            return _initialInviteReceiver.Redirect(target);
        }

        /// <summary>
        /// Send REFER to remote party
        /// </summary>
        /// <param name="address"></param>
        public void RemoteRedirect(SIPAddress address)
        {
            lock (Call.Sync)
            {
                var task = new LocalRedirectTask(Call, _byeUA, _session, address);
                Call.CallRequestScheduler.EnqueueRequest(task);
            }
            Call.CallRequestScheduler.TryStartNextRequest();
        }

        /// <summary>
        /// Puts remote party on hold by sending re-INVITE
        /// </summary>
        public void Hold()
        {
            lock (Call.Sync)
            {
                var task = CreateHold();
                Call.CallRequestScheduler.EnqueueRequest(task);
            }
            Call.CallRequestScheduler.TryStartNextRequest();
        }

        /// <summary>
        /// Unholds remote party by sending re-INVITE
        /// </summary>
        public void Unhold()
        {
            lock (Call.Sync)
            {
                var task = CreateUnhold();
                Call.CallRequestScheduler.EnqueueRequest(task);
            }
            Call.CallRequestScheduler.TryStartNextRequest();
        }

        /// <summary>
        /// This method toggles Call On Hold state between local and remote. Allows the user of the API to ensure, that call hold can be even started when a call is in Hold by remote party.
        /// </summary>
        public void ToggleHold()
        {
            lock (Call.Sync)
            {
                var task = new LocalToggleHoldSenderTask(Call, _byeUA, _session);
                Call.CallRequestScheduler.EnqueueRequest(task);
            }
            Call.CallRequestScheduler.TryStartNextRequest();
        }

        public void SendReInvite()
        {
            lock (Call.Sync)
            {
                var task = new LocalReInviteSenderTask(Call, _byeUA, _session);
                Call.CallRequestScheduler.EnqueueRequest(task);
            }
            Call.CallRequestScheduler.TryStartNextRequest();
        }

        public void ModifyCallType(IEnumerable<MediaType> mediaTypes)
        {
            lock (Call.Sync)
            {
                var task = new ModifyCallTypeTask(Call, _byeUA, _session, mediaTypes);
                Call.CallRequestScheduler.EnqueueRequest(task);
            }
            Call.CallRequestScheduler.TryStartNextRequest();
        }

        /// <summary>
        /// Returns the task without queuing it; Hold is the method that enqueues and starts it.
        /// </summary>
        public ICallRequestTask CreateHold()
        {
            return new LocalHoldSenderTask(Call, _byeUA, _session);
        }

        public ICallRequestTask CreateUnhold()
        {
            return new LocalUnholdSenderTask(Call, _byeUA, _session);
        }

        public void Close()
        {
            // Unsubscribing stops the _currentRequest tracking before the session is closed.
            Call.CallRequestScheduler.NextRequest -= CallRequestScheduler_NextRequest;
            _session.Close();
        }

        public void OnResponseReceived(InviteResponseArgs args)
        {
            CallRequestTaskID requestID;
            lock (Call.Sync)
            {
                // True matches tasks that sent the INVITE, which are the ones expecting responses.
                // Example: a response with CSeq 0 while the current INVITE task has CSeq 3 is
                // looked up with CSeq 3. With no current task the CSeq stays 0, and a missing
                // Call-ID becomes empty.
                requestID = new CallRequestTaskID("INVITE", args.CSeq, args.CallID, true);
                if (string.IsNullOrEmpty(requestID.CallID))
                {
                    requestID.CallID = _currentRequest != null ? _currentRequest.RequestID.CallID : string.Empty;
                }
                if (args.CSeq == 0)
                {
                    requestID.CSeq = _currentRequest != null ? _currentRequest.RequestID.CSeq : 0;
                }
            }

            // The lookup runs outside Call.Sync, and a response that matches no registered task is
            // dropped.
            var request = Call.RequestContainer.GetRequest(requestID);
            if (request == null)
                return;

            request.OnResponseReceived(args);
        }

        public void OnBeginIncomingCall(UserSIPInfo otherPartySIPInfo)
        {
            // Only the caller's SIP info is stored here; the call's task is created in
            // OnInitialInviteReceived.
            Call.OtherPartyInfo = otherPartySIPInfo;
        }

        /// <summary>
        /// Called when incoming invite arrives
        /// </summary>
        public void OnInitialInviteReceived(InviteArgs args)
        {
            lock (Call.Sync)
            {
                // Stored before queuing, so user replies can reach the task as soon as it exists.
                var task = new LocalInitialInviteReceiverTask(Call, _byeUA, _session, args, _sendRinging);
                _initialInviteReceiver = task;
                Call.CallRequestScheduler.EnqueueRequest(task);
            }
            Call.CallRequestScheduler.TryStartNextRequest();
        }

        public void EnsureRinging()
        {
            if (_initialInviteReceiver != null)
            {
                _initialInviteReceiver.EnsureRingingConsistency();
            }
        }

        public void OnRequestReceived(InviteArgs args)
        {
            lock (Call.Sync)
            {
                // Each later INVITE on the call becomes a re-INVITE receiver task, queued on the
                // scheduler like the sending tasks.
                var task = new LocalReInviteReceiverTask(Call, _byeUA, _session, args);
                Call.CallRequestScheduler.EnqueueRequest(task);
            }
            Call.CallRequestScheduler.TryStartNextRequest();
        }

        public void OnAckReceived(AckArgs args)
        {
            CallRequestTaskID requestID;
            lock (Call.Sync)
            {
                // False matches receiver tasks, whose Init uses the same flag; a missing Call-ID
                // or a zero CSeq falls back to the current INVITE task, as for responses.
                requestID = new CallRequestTaskID("INVITE", args.CSeq, args.CallID, false);
                if (string.IsNullOrEmpty(requestID.CallID))
                {
                    requestID.CallID = _currentRequest != null ? _currentRequest.RequestID.CallID : string.Empty;
                }
                if (args.CSeq == 0)
                {
                    requestID.CSeq = _currentRequest != null ? _currentRequest.RequestID.CSeq : 0;
                }

            }
            var request = Call.RequestContainer.GetRequest(requestID);
            if (request == null)
                return;

            // The ACK is handed over as a request, and LocalInviteReceiverTask.OnRequestReceived
            // then closes the exchange.
            request.OnRequestReceived(args);
        }

        /// <summary>
        /// Event handler to keep track of current task
        /// </summary>
        private void CallRequestScheduler_NextRequest(object sender, GenericEventArgs<ICallRequestTask> e)
        {
            lock (Call.Sync)
            {
                // A non-INVITE task clears the tracking, so responses and ACKs are not filled in
                // from an INVITE task that is no longer current.
                if (e.Item.Type != "INVITE")
                {
                    _currentRequest = null;
                    return;
                }
                _currentRequest = e.Item;
            }
        }
    }
}
