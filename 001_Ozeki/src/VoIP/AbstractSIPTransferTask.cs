/*
 * Common base for outgoing and incoming REFER tasks on one call. It holds the call, the refer
 * manager, the resolved REFER user agent and a logger named after the call's logger plus ".REFER".
 * The manager uses the "REFER" Type to track the current transfer task, and passes transfer state
 * changes to TransferStateChanged, which finishes the task.
 */
namespace Ozeki.VoIP
{
    using System;
    using Ozeki.Common;

    internal abstract class AbstractSIPTransferTask : AbstractCallRequestTask
    {
        protected IInternalSIPCall Call
        {
            get;
            private set;
        }

        protected ILog Logger
        {
            get;
            private set;
        }

        protected ISIPReferManager ReferManager
        {
            get;
            private set;
        }

        protected IReferSenderUA ReferSender
        {
            get;
            private set;
        }

        protected AbstractSIPTransferTask(IInternalSIPCall callArgs, ISIPReferManager referManager)
        {
            this.Call = callArgs;
            this.ReferManager = referManager;
            this.ReferSender = callArgs.DependencyContainer.Resolve<IReferSenderUA>();
            this.Logger = LogManager.GetLogger(callArgs.Logger.Name + ".REFER");
        }

        public override string Type
        {
            get { return "REFER"; }
        }

        internal virtual void TransferStateChanged(TransferState transferState)
        {
            // A failed transfer or a Completed one ends the task; any other state, such as Trying,
            // leaves it running.
            if (transferState.IsTransferFailed())
            {
                OnFinished();
                return;
            }

            if (transferState == TransferState.Completed)
            {
                OnFinished();
                return;
            }
        }
    }
}
