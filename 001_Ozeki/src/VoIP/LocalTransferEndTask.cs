/*
 * Ends a local transfer. If a transfer is marked in progress, it clears that mark and puts the
 * call back the way the prepare step left it. When the prepare step placed the hold itself, an
 * unhold request is queued on the call, and this task finishes only when that request finishes.
 * Otherwise the recorded pre-transfer state is restored at once with the reason "Transfer failed".
 */
using System;

namespace Ozeki.VoIP
{
    internal class LocalTransferEndTask : AbstractLocalTransferTask
    {
        private ILocalInviteManager _inviteManager;

        public LocalTransferEndTask(IInternalLocalCall call, SessionReferManager session, ILocalReferManager referManager, ILocalInviteManager inviteManager)
            : base(call, session, referManager)
        {
            _inviteManager = inviteManager;
        }

        public override string Type
        {
            get
            {
                return "REFER end";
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
            // With no transfer in progress there is nothing to undo, so the task finishes and
            // reports false.
            if(!ReferManager.TransferParams.Transferring)
            {
                OnFinished();
                return false;
            }
            
            // Cleared before either branch, so a later prepare task can start a new transfer.
            ReferManager.TransferParams.Transferring = false;            
            if(!ReferManager.TransferParams.InternalHold)
            {
                Call.CallStateManager.SetState(ReferManager.TransferParams.StateBeforeTransfer, 0, "Transfer failed", true);
                OnFinished();
                return true;
            }

            ReferManager.TransferParams.InternalHold = false;
            var task = _inviteManager.CreateUnhold();
            // Attached before Start, so the handler is in place however soon the unhold request
            // finishes.
            task.Finished += delegate(object sender, EventArgs e) { OnFinished(); };
            CallRequestTaskID id = task.Init();
            Call.RequestContainer.Add(id, task);
            task.Start();
            return true;
        }
    }
}
