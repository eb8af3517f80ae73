/*
 * REFER task that asks the session to perform an attended transfer of this call (the transferor)
 * to another local call (the target). OnStart checks three things: this call is Transferring, the
 * target is an AbstractLocalCall, and the target is in a call. It then subscribes to the target's
 * AttendedTransferPrepared and tries to start. StartTransfer sends only once the target's
 * TransferParams report Transferring, and it sends at most once. If the transfer fails, the
 * target's transfer is ended and a LocalTransferEndTask is queued for this call. If it completes,
 * both calls are hung up.
 */
using Ozeki.Common;
using System;
using System.Threading;

namespace Ozeki.VoIP
{
    internal class LocalAttendedTransferSender : AbstractLocalTransferTask
    {
        private AbstractLocalCall _transferor;
        private AbstractLocalCall _target;
        private ILocalInviteManager _inviteManager;
        private bool _started;
        private object _sync;
        private ILog _logger;
        /// <summary>
        /// A once-only flag used with Interlocked. 0 means the end task has not been queued yet.
        /// </summary>
        private int taskFinished;

        public LocalAttendedTransferSender(IInternalLocalCall call, SessionReferManager session, ILocalReferManager referManager, ILocalInviteManager inviteManager, ICall target, ILog logger) : base(call, session, referManager)
        {
            _transferor = call as AbstractLocalCall;
            // This is null when the target is not an AbstractLocalCall. OnStart rejects that case.
            _target = target as AbstractLocalCall;
            _inviteManager = inviteManager;
            _sync = new object();
            _logger = logger;
        }

        protected override bool LocalRequest
        {
            get
            {
                return true;
            }
        }

        protected override bool OnStart()
        {
            if (Call.CallState != CallState.Transferring)
            {
                LogManager.LogWithCode(_logger, 70033, "Cannot start attended transfer. Call is not in Transferring state. State:" + Call.CallState.ToString());
                OnFinished();
                return false;
            }
            if (_target == null)
            {
                LogManager.LogWithCode(_logger, 70033, "Cannot start attended transfer. Target is null.");
                OnFinished();
                return false;
            }
            if (CallStateEx.IsInCall(_target.CallState) == false)
            {
                LogManager.LogWithCode(_logger, 70033, "Cannot start attended transfer. Target call is in invalid state:" + _target.CallState.ToString());
                OnFinished();
                return false;
            }
            LogManager.LogWithCode(Call.Logger, 70009, _target.CallID);
            // The handler is attached before the first attempt. If the target is not prepared yet,
            // its AttendedTransferPrepared event retries StartTransfer later. OnFinished detaches
            // the handler.
            _target.LocalTransferManager.AttendedTransferPrepared += LocalTransferManager_AttendedTransferPrepared;
            StartTransfer();
            return true;
        }

        private void LocalTransferManager_AttendedTransferPrepared(object sender, EventArgs e)
        {
            StartTransfer();
        }

        protected override void OnFinished()
        {
            if (_target != null)
            {
                _target.LocalTransferManager.AttendedTransferPrepared -= LocalTransferManager_AttendedTransferPrepared;
            }
            base.OnFinished();
        }

        private void StartTransfer()
        {
            AttendedTransferArgs args;
            lock (_sync)
            {
                // The target has not finished its own preparation yet. The event handler will call
                // this method again.
                if (_target.LocalTransferManager.TransferParams.Transferring == false)
                {
                    return;
                }
                // Both the direct call in OnStart and the event can reach this point. _started,
                // checked under _sync, lets only the first of them send.
                if (_started)
                {
                    return;
                }
                _started = true;
                args = new AttendedTransferArgs(_transferor.Owner.ExtensionID, _target);
                args.Transferor = _transferor;
                // These come from Init, so the session's accept or reject response can be matched
                // back to this task by its CSeq and call ID.
                args.CSeq = RequestID.CSeq;
                args.CallID = RequestID.CallID;
            }
            // The session is notified outside the lock, so its handlers do not run while _sync is
            // held.
            Session.OnAttendedTransferRequested(args);
        }

        internal override void TransferStateChanged(TransferStateChangedEventArgs args)
        {
            base.TransferStateChanged(args);
            var state = args.TransferState;
            if (TransferStateEx.IsTransferFailed(state))
            {
                // On failure the target leaves its transfer state. This call's own preparation is
                // undone by the queued LocalTransferEndTask.
                _target.LocalTransferManager.EndTransfer();
                OnFinishStartEndTransferTask();
                return;
            }
            if (state == TransferState.Completed)
            {
                _target.HangUp();
                _transferor.HangUp();
                OnFinished();
                return;
            }
        }

        private void OnFinishStartEndTransferTask()
        {
            // Only the first failure queues the end task. Any later call returns here.
            if (Interlocked.Exchange(ref taskFinished, 1) != 0)
            {
                return;
            }
            var end = new LocalTransferEndTask(Call, Session, ReferManager, _inviteManager);
            Call.CallRequestScheduler.EnqueueRequest(end);
            OnFinished();
        }
    }
}
