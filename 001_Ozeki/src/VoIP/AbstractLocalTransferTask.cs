/*
 * Base class for the local REFER tasks that run on a call's request scheduler. Init builds the
 * task ID from the "REFER" type, the next CSeq from the call's sequencer, the call ID and the
 * subclass's LocalRequest flag. Subclasses copy that CSeq and call ID into the transfer args they
 * hand to the session, so a later response can be matched back to the task. OnResponseReceived
 * turns a transfer response into an Accepted or Rejected state, reports it to the refer manager
 * and finishes the task. Subclasses override TransferStateChanged to react to later transfer
 * states.
 */
using Ozeki.Common;
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents a task of call request.
    /// </summary>
    internal abstract class AbstractLocalTransferTask : AbstractCallRequestTask
    {
        /// <summary>
        /// The call state saved just before the call is switched to Transferring, so that a failed
        /// transfer can restore it.
        /// </summary>
        protected CallState StateBeforeTransfer
        {
            get;
            set;
        }

        protected IInternalLocalCall Call
        {
            get;
            private set;
        }

        protected SessionReferManager Session
        {
            get;
            private set;
        }

        protected ILocalReferManager ReferManager
        {
            get;
            private set;
        }

        protected abstract bool LocalRequest
        {
            get;
        }

        protected AbstractLocalTransferTask(IInternalLocalCall call, SessionReferManager session, ILocalReferManager referManager)
        {
            Call = call;
            Session = session;
            ReferManager = referManager;
        }

        public override string Type
        {
            get
            {
                return "REFER";
            }
        }

        public override CallRequestTaskID Init()
        {
            RequestID = new CallRequestTaskID(Type, Call.CSequencer.GetNextCSeq(), Call.CallID, LocalRequest);
            return RequestID;
        }

        /// <summary>
        /// Called when response received to this task.
        /// </summary>
        public override void OnResponseReceived(ICallResponse response)
        {
            var args = response as TransferResponseArgs;
            if (args == null)
            {
                return;
            }
            // If the call has already left Transferring, for example because it was restored after
            // a failure, a late response is dropped and the task is not finished here.
            if (Call.CallState != CallState.Transferring)
            {
                return;
            }
            TransferState ts;
            if (args.IsSuccessful())
            {
                ts = TransferState.Accepted;
            }
            else
            {
                ts = TransferState.Rejected;
            }
            // The state event goes out before the raw response event, and OnFinished runs last, so
            // both notifications happen while this task is still running.
            TransferStateChangedEventArgs tsargs = new TransferStateChangedEventArgs(args.StatusCode, args.ReasonPhrase, ts);
            ReferManager.OnTransferStateChanged(tsargs);
            ReferManager.OnTransferResponseReceived(args);
            OnFinished();
        }

        internal virtual void TransferStateChanged(TransferStateChangedEventArgs args)
        {

        }
    }
}
