/*
 * Prepares an attended transfer on a local call. It first checks that the call, and the target
 * call if one is given, are in a call state. It then marks the transfer as in progress in the
 * refer manager's shared transfer parameters and records the current call state, which the end
 * task restores. A call that is not already held is put on hold through a queued hold request, and
 * it enters Transferring only after that request finishes.
 */
using System;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class LocalTransferPrepareTask : AbstractLocalTransferTask
    {
        private ILocalInviteManager _inviteManager;
        private ILog _logger;
        private ICall _target;

        public LocalTransferPrepareTask(IInternalLocalCall call, SessionReferManager session, ILocalReferManager referManager, ILocalInviteManager inviteManager, ILog logger, ICall target)
            : base(call, session, referManager)
        {
            _inviteManager = inviteManager;
            _logger = logger;
            _target = target;
        }

        public override string Type
        {
            get
            {
                return "REFER prepare";
            }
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
            // Each rejection logs code 70033, finishes the task and returns false, leaving the
            // transfer parameters untouched.
            if(Call.CallState == CallState.Transferring)
            {
                LogManager.LogWithCode(_logger, 70033, "Cannot prepare attended transfer. Call is in Transferring state.");
                OnFinished();
                return false;
            }
            else if(!CallStateEx.IsInCall(Call.CallState))
            {
                LogManager.LogWithCode(_logger, 70033, "Cannot prepare attended transfer. Call is in invalid state. State:" + Call.CallState.ToString());
                OnFinished();
                return false;
            }
            else if ((_target != null) && (!CallStateEx.IsInCall(_target.CallState)))
            {
                LogManager.LogWithCode(_logger, 70033, "Cannot prepare attended transfer. Target call is in invalid state:" + _target.CallState.ToString());
                OnFinished();
                return false;
            }
            
            // A second prepare while a transfer is marked in progress finishes quietly with false
            // and sends no hold.
            if(ReferManager.TransferParams.Transferring)
            {
                OnFinished();
                return false;
            }

            ReferManager.TransferParams.Transferring = true;
            ReferManager.TransferParams.StateBeforeTransfer = Call.CallState;
            // LocalHeld and InactiveHeld calls are already held, so no hold is sent and
            // InternalHold is not set here.
            if(Call.CallState != CallState.LocalHeld && Call.CallState != CallState.InactiveHeld)
            {
                // Tells the end task that this task placed the hold and that it must send the
                // matching unhold.
                ReferManager.TransferParams.InternalHold = true;
                var task = _inviteManager.CreateHold();
                task.Finished += delegate(object sender, EventArgs e) { OnSuccess();};
                CallRequestTaskID id = task.Init();
                Call.RequestContainer.Add(id, task);
                task.Start();
                return true;
            }

            OnSuccess();
            return true;
        }

        /// <summary>
        /// Reached directly or from the hold request's Finished event. It moves the call to
        /// Transferring and then finishes this task.
        /// </summary>
        private void OnSuccess()
        {
            Call.CallStateManager.SetState(CallState.Transferring, 0, "Transferring", true);
            OnFinished();
        }

    }
}
