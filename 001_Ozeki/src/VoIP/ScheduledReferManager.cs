/*
 * Runs SIP REFER call transfers for one call, in both directions, by wrapping each transfer as a
 * task on the call's request scheduler. Outgoing blind and attended transfers and incoming REFER
 * requests are queued under the call lock and then started outside it. The scheduler's NextRequest
 * event records which transfer task is current, and responses are matched to tasks by a key built
 * from "REFER", CSeq and Call-ID. Once SetSubscription attaches a subscription, progress goes out
 * as NOTIFY sipfrag bodies or comes in as parsed notifications. Each change updates TransferState,
 * raises TransferStateChanged and is passed to the current task.
 */
namespace Ozeki.VoIP
{
    using System;
    using Ozeki.Common;

    internal class ScheduledReferManager : BaseCallManager, IReferManager, ISIPReferReceiver, ISIPReceiver<ReferRequestArgs, ReferResponseArgs>, IReferReceiver, ISIPReceiver<ReferRequestArgs, TransferResponseArgs>, ISIPReferManager
    {
        /// <summary>
        /// Turns incoming sipfrag NOTIFY bodies into transfer state changes; a body it cannot read
        /// yields null and is ignored.
        /// </summary>
        private MessageSipFragParser _sipFragParser;
        private CallHelper _callHelper;
        /// <summary>
        /// The scheduler task now running, kept only while it is a REFER transfer task; cleared as
        /// soon as a non-REFER task comes next.
        /// </summary>
        private AbstractSIPTransferTask _currentRequest;
        /// <summary>
        /// A lock separate from Call.Sync that guards the subscription, TransferState and
        /// StateBeforeTransfer.
        /// </summary>
        private Object _sync;

        public ScheduledReferManager(IInternalSIPCall args)
            : base(args)
        {
            _sipFragParser = new MessageSipFragParser();
            _callHelper = args.DependencyContainer.Resolve<CallHelper>();
            _sync = new Object();
            // The handler stays attached until Close removes it, so Close must be called when the
            // call is done.
            this.Call.CallRequestScheduler.NextRequest += new EventHandler<GenericEventArgs<ICallRequestTask>>(CallRequestScheduler_NextRequest);
        }

        public event EventHandler<BlindTransferArgs> BlindTransferRequested;

        public event EventHandler<AttendedTransferArgs> AttendedTransferRequested;

        public event EventHandler<TransferResponseArgs> TransferResponseReceived;

        public event EventHandler<TransferStateChangedEventArgs> TransferStateChanged;

        public bool SendBlindTransfer(BlindTransferArgs args)
        {
            lock (Call.Sync)
            {
                BlindTransferSenderTask taskArgs = new BlindTransferSenderTask(this.Call, this, args);
                // Queuing happens under the call lock, but the scheduler is started after the lock
                // is released, and its result is returned.
                this.Call.CallRequestScheduler.EnqueueRequest(taskArgs);
            }
            return this.Call.CallRequestScheduler.TryStartNextRequest();
        }

        public bool SendAttendedTransfer(AttendedTransferArgs args)
        {
            lock (Call.Sync)
            {
                AttendedTransferSenderTask taskArgs = new AttendedTransferSenderTask(this.Call, this, args);
                this.Call.CallRequestScheduler.EnqueueRequest(taskArgs);
            }
            return this.Call.CallRequestScheduler.TryStartNextRequest();
        }

        public void NotifyTransferStateChanged(TransferStateChangedEventArgs e)
        {
            bool isTerminateCall = false;
            lock (_sync)
            {
                // With no subscription there is no peer to notify, so nothing is sent and no event
                // is raised.
                if (Subscription == null)
                    return;

                // Any state other than Trying is final, so the subscription is marked terminated
                // with NoResource before this last NOTIFY is sent.
                if (e.TransferState != TransferState.Trying)
                {
                    Subscription.SetState(SubscriptionState.Terminated, TerminationReason.NoResource, false);
                    isTerminateCall = true;
                }

                String contentType = "message/sipfrag";
                string reasonPhrase = _callHelper.GetReasonPhrase(e.StatusCode, e.ReasonPhrase);
                // For example, status 180 gives "SIP/2.0 180 Ringing" if GetReasonPhrase returns
                // "Ringing" for it.
                string sipfrag = string.Format("SIP/2.0 {0} {1}", e.StatusCode, reasonPhrase);

                this.TransferState = e.TransferState;
                this.Subscription.SendNotify(contentType, sipfrag);
            }

            // Raising the event and updating the subscription state happen outside _sync, so
            // handlers run without this lock held.
            OnTransferStateChanged(e);
            if (isTerminateCall)
                Subscription.OnStateChanged();
        }

        public void RejectTransfer(int statusCode = 403)
        {
            // The rejection carries no owner ID and uses the given status, 403 unless the caller
            // chooses another.
            TransferResponseArgs response = TransferResponseArgs.CreateFromStatusCode(null, statusCode, 200);
            SendReferResponse(response);
        }

        public void AcceptTransfer(string ownerID, int expires = 200)
        {
            // 202 Accepted tells the referrer the transfer will be attempted; expires defaults to
            // 200.
            TransferResponseArgs response = TransferResponseArgs.CreateFromStatusCode(ownerID, 202, expires);
            SendReferResponse(response);
        }

        public void SendTransferResponse(TransferResponseArgs args)
        {
            SendReferResponse(args);
        }

        public void OnRequestReceived(ReferRequestArgs args)
        {
            lock (Call.Sync)
            {
                TransferReceiverTask referTask = new TransferReceiverTask(this.Call, this, args);
                this.Call.CallRequestScheduler.EnqueueRequest(referTask);
            }
            this.Call.CallRequestScheduler.TryStartNextRequest();
        }

        public void OnResponseReceived(ReferResponseArgs args)
        {
            // The key is built with the flag set to true and looked up in SIPRequestContainer. A
            // response matching no pending REFER by CSeq and Call-ID is dropped.
            CallRequestTaskID taskID = new CallRequestTaskID("REFER", args.CSeq, args.CallID, true);
            ICallRequestTask task;
            lock (this.Call.Sync)
                task = this.Call.SIPRequestContainer.GetRequest(taskID);
            if (task == null)
                return;

            task.OnResponseReceived(args);
        }

        public void OnResponseReceived(TransferResponseArgs args)
        {
        }

        public int CheckedLocalCSeq
        {
            get;
            set;
        }

        public TransferState TransferState
        {
            get;
            set;
        }

        public Subscription Subscription
        {
            get;
            set;
        }

        public CallState StateBeforeTransfer
        {
            get;
            set;
        }

        public void SetSubscription(Subscription subscription)
        {
            lock (_sync)
            {
                subscription.StateChanged += new EventHandler<SubscriptionStateChangeEventArgs>(subscription_StateChanged);
                subscription.NotificationReceived += new EventHandler<EventPackage>(subscription_NotificationReceived);
                this.Subscription = subscription;
                this.TransferState = TransferState.Trying;
                // The call state is saved here so that it can be restored if the subscription ends
                // before the transfer succeeds.
                this.StateBeforeTransfer = Call.CallState;
            }
        }

        public void OnTransferStateChanged(TransferStateChangedEventArgs stateChangedArgs)
        {
            this.TransferState = stateChangedArgs.TransferState;

            if (TransferStateChanged != null)
                TransferStateChanged(this, stateChangedArgs);

            // The state is passed to the running task only when the scheduler's current task is a
            // transfer task.
            if (_currentRequest != null)
                _currentRequest.TransferStateChanged(stateChangedArgs.TransferState);
        }

        public void OnTransferResponseReceived(TransferResponseArgs tArgs)
        {
            if (TransferResponseReceived != null)
                TransferResponseReceived(this, tArgs);
        }

        public void OnBlindTransferRequested(SIPAddress referredBy, SIPAddress target)
        {
            if (BlindTransferRequested != null)
                BlindTransferRequested(this, new BlindTransferArgs(referredBy, target));
        }

        public void OnAttendedTransferRequested(SIPAddress referredBy, ISessionCall target, DialogID targetDialogID, SIPAddress targetSIPAddress)
        {
            if (AttendedTransferRequested != null)
                AttendedTransferRequested(this, new AttendedTransferArgs(
                    referredBy,
                    target,
                    targetDialogID,
                    targetSIPAddress));
        }

        private void CallRequestScheduler_NextRequest(object sender, GenericEventArgs<ICallRequestTask> e)
        {
            // A non-REFER task replaces the current one, so no transfer task stays current.
            if (e.Item.Type != "REFER")
            {
                _currentRequest = null;
                return;
            }

            AbstractSIPTransferTask task = e.Item as AbstractSIPTransferTask;
            // A REFER task of another type leaves _currentRequest unchanged.
            if (task == null)
                return;

            _currentRequest = task;
        }

        public void Close()
        {
            this.Call.CallRequestScheduler.NextRequest -= new EventHandler<GenericEventArgs<ICallRequestTask>>(CallRequestScheduler_NextRequest);
        }

        public void SendReferResponse(TransferResponseArgs e)
        {
            CallRequestTaskID taskID;
            lock (Call.Sync)
            {
                // Responses we send are keyed with the flag set to false and looked up in
                // RequestContainer, not SIPRequestContainer.
                taskID = new CallRequestTaskID("REFER", e.CSeq, e.CallID, false);

                // Missing Call-ID and CSeq are taken from the current task. For example, a
                // response with CSeq 0 while a REFER task with CSeq 5 is running is keyed with 5.
                // With no current task, the key uses an empty Call-ID and CSeq 0.
                if (String.IsNullOrEmpty(taskID.CallID))
                    taskID.CallID = _currentRequest != null ? _currentRequest.RequestID.CallID : String.Empty;

                if (e.CSeq == 0)
                    taskID.CSeq = _currentRequest != null ? _currentRequest.RequestID.CSeq : 0;
            }

            var task = Call.RequestContainer.GetRequest(taskID);
            // If no queued task matches the key, the response is not delivered to any task.
            if (task == null)
                return;

            task.OnResponseReceived(e);
        }

        private void subscription_StateChanged(object sender, SubscriptionStateChangeEventArgs e)
        {
            Subscription subscription = sender as Subscription;
            if (subscription == null)
                return;

            TransferStateChangedEventArgs state = null;
            bool isTerminateCall = false;

            lock (_sync)
            {
                // Only termination matters here; on termination both handlers are removed so that
                // an ended subscription raises no more events.
                if (e.EventState == SubscriptionState.Terminated)
                {
                    subscription.StateChanged -= new EventHandler<SubscriptionStateChangeEventArgs>(subscription_StateChanged);
                    subscription.NotificationReceived -= new EventHandler<EventPackage>(subscription_NotificationReceived);

                    // A newer subscription may already be attached, so the property is cleared
                    // only if it still holds this one.
                    if (subscription.Equals(Subscription))
                        Subscription = null;

                    // Ending while the transfer is still Trying means it never finished, so it is
                    // treated as failed.
                    if (TransferState == TransferState.Trying)
                    {
                        state = new TransferStateChangedEventArgs();
                        state.TransferState = TransferState.Failed;
                        TransferState = state.TransferState;
                    }

                    if (this.TransferState.IsTransferFailed())
                    {
                        // On failure the call goes back to the state it had before the transfer,
                        // with the reason "Transfer failed".
                        Call.CallStateManager.SetState(StateBeforeTransfer, 0, "Transfer failed", true);
                        isTerminateCall = true;
                    }
                }
            }

            if (state != null)
                OnTransferStateChanged(state);

            // The call state event is raised after _sync is released.
            if (isTerminateCall)
                this.Call.CallStateManager.OnCallStateChanged();
        }

        private void subscription_NotificationReceived(object sender, EventPackage e)
        {
            Subscription subscription = sender as Subscription;
            if (subscription == null)
                return;

            TransferStateChangedEventArgs stateChanged;
            lock (_sync)
            {
                // Notifications from a subscription that has been replaced are ignored.
                if (!this.Subscription.Equals(subscription))
                    return;

                stateChanged = _sipFragParser.Parse(e.Body);
                if (stateChanged == null)
                    return;

                TransferState = stateChanged.TransferState;
            }

            // The event is raised after the lock is released, so handlers run without _sync held.
            OnTransferStateChanged(stateChanged);
        }
    }
}
