/*
 * The call's local REFER manager. Its public transfer operations create tasks and queue them on
 * the call's request scheduler under Call.Sync, then call TryStartNextRequest outside the lock. A
 * NextRequest handler on the scheduler remembers the REFER task currently running. Transfer state
 * changes are routed to that task, and the reference is cleared when the transfer fails or
 * completes. A transfer response is matched by rebuilding a REFER task ID from its CSeq and
 * CallID, with the local flag set, and looking it up in the call's request container.
 */
using Ozeki.Common;
using Ozeki.Network;
using System;

namespace Ozeki.VoIP
{
    internal class ScheduledLocalReferManager : BaseLocalCallManager, ILocalReferManager
    {
        private SessionReferManager _session;
        private AbstractLocalTransferTask _currentRequest;
        private IByeManager _byeManager;
        private ILocalInviteManager _inviteManager;
        private ILog _logger;

        public IReferManager Session
        {
            get
            {
                return _session;
            }
        }
        public LocalTransferParams TransferParams { get; private set;}

        public ScheduledLocalReferManager(IInternalLocalCall call, ILocalInviteManager inviteManager, IByeManager byeManager) : base(call)
        {
            _byeManager = byeManager;
            _inviteManager = inviteManager;
            _session = new SessionReferManager(this);
            TransferParams = new LocalTransferParams();
            _logger = LogManager.GetLogger(call.Logger.Name + ".REFER");

            // This subscription stays until Close removes it.
            Call.CallRequestScheduler.NextRequest += CallRequestScheduler_NextRequest;
        }

        public event EventHandler AttendedTransferPrepared;

        public event EventHandler<TransferResponseArgs> TransferResponseReceived;

        public event EventHandler<TransferStateChangedEventArgs> TransferStateChanged;

        public bool BlindTransfer(string target)
        {
            lock (Call.Sync)
            {
                var task = new LocalBlindTransferSenderTask(Call, _session, this, target, _byeManager);
                Call.CallRequestScheduler.EnqueueRequest(task);
            }
            // The return value tells whether the scheduler started a request, not whether the
            // transfer succeeded.
            return Call.CallRequestScheduler.TryStartNextRequest();
        }

        public bool AttendedTransfer(ICall target)
        {
            lock (Call.Sync)
            {
                var acall = target as AbstractLocalCall;
                if (acall == null)
                {
                    return false;
                }
                // The target prepares its own side first. This call then queues its prepare task
                // ahead of the attended sender, which needs this call to be Transferring and waits
                // until the target is Transferring.
                acall.LocalTransferManager.PrepareTransfer();
                var prepareTask = new LocalTransferPrepareTask(Call, _session, this, _inviteManager, _logger, target);
                Call.CallRequestScheduler.EnqueueRequest(prepareTask);
                var task = new LocalAttendedTransferSender(Call, _session, this, _inviteManager, target, _logger);
                Call.CallRequestScheduler.EnqueueRequest(task);
            }
            return Call.CallRequestScheduler.TryStartNextRequest();
        }

        public bool PrepareTransfer()
        {
            lock (Call.Sync)
            {
                // If a transfer is already in progress, this returns true and queues nothing.
                if(TransferParams.Transferring)
                {
                    return true;
                }
                var prepareTask = new LocalTransferPrepareTask(Call, _session, this, _inviteManager, _logger, null);
                // AttendedTransferPrepared is raised when the prepare task finishes.
                prepareTask.Finished += (object sender, EventArgs e)=> 
                {
                    OnAttendedTransferPrepared();
                };
                Call.CallRequestScheduler.EnqueueRequest(prepareTask);
            }
            return Call.CallRequestScheduler.TryStartNextRequest();
        }

        public void EndTransfer()
        {
            lock (Call.Sync)
            {
                var end = new LocalTransferEndTask(Call, _session, this, _inviteManager);
                Call.CallRequestScheduler.EnqueueRequest(end);
            }
            Call.CallRequestScheduler.TryStartNextRequest();
        }

        public void NotifyTransferState(TransferStateChangedEventArgs e)
        {
            // Sends the state to the session's listeners. Routing a state to the current task is
            // done by OnTransferStateChanged.
            _session.OnTransferStateChanged(e);
        }

        public void OnTransferStateChanged(TransferStateChangedEventArgs e)
        {
            lock (Call.Sync)
            {
                // With no REFER task running, the state change is dropped, and even
                // TransferStateChanged is not raised.
                if(_currentRequest == null)
                {
                    return;
                }
                LogManager.LogWithCode(Call.Logger, 70011, e.TransferState, e.StatusCode, e.ReasonPhrase);
            }
            TransferStateChanged?.Invoke(this, e);
            _currentRequest.TransferStateChanged(e);
            // Failed and Completed are terminal, so later state changes no longer reach this task.
            if (TransferStateEx.IsTransferFailed(e.TransferState) || e.TransferState == TransferState.Completed)
            {
                _currentRequest = null;
            }
        }

        public void Close()
        {
            if(Call != null && Call.CallRequestScheduler != null)
            {
                Call.CallRequestScheduler.NextRequest -= CallRequestScheduler_NextRequest;
            }
        }

        public void OnBlindTransferRequested(BlindTransferArgs args)
        {

        }

        public void OnAttendedTransferRequested(AttendedTransferArgs args)
        {

        }

        public void OnTransferResponseReceived(TransferResponseArgs args)
        {
            TransferResponseReceived?.Invoke(this, args);
        }

        public void OnAttendedTransferPrepared()
        {
            AttendedTransferPrepared?.Invoke(this, EventArgs.Empty);
        }

        public void OnRequestReceived(ReferRequestArgs args)
        {

        }

        public void OnResponseReceived(TransferResponseArgs args)
        {
            // The local flag is true, which matches the IDs built by the local transfer tasks,
            // whose LocalRequest is true.
            var reqid = new CallRequestTaskID("REFER", args.CSeq, args.CallID, true);
            var req = Call.RequestContainer.GetRequest(reqid);
            if (req == null)
            {
                return;
            }
            req.OnResponseReceived(args);
        }

        private void CallRequestScheduler_NextRequest(object sender, GenericEventArgs<ICallRequestTask> e)
        {
            lock (Call.Sync)
            {
                // Only scheduled tasks that are REFER and derive from AbstractLocalTransferTask
                // become the current request. Any other task leaves it unchanged.
                if (e.Item.Type != "REFER")
                {
                    return;
                }
                var trrequest = e.Item as AbstractLocalTransferTask;
                if (trrequest == null)
                {
                    return;
                }
                _currentRequest = trrequest;
            }
        }


    }
}
