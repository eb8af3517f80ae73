/*
 * Base for tasks that send an outgoing REFER to transfer the current call. The scheduler calls
 * Init for the task ID and then OnStart, which defers to the subclass's StartTransfer; subclasses
 * build addresses and call SendRefer. SendRefer registers the task in the call's
 * SIPRequestContainer so the refer manager can route the REFER response back to
 * OnResponseReceived. That method forwards one response to the manager and finishes the task,
 * while the NOTIFY subscription stays with the manager.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;

    internal abstract class AbstractSIPTransferSenderTask : AbstractSIPTransferTask
    {
        protected abstract bool StartTransfer();

        protected BaseTransferArgs TransferArgs
        {
            get;
            private set;
        }

        protected AbstractSIPTransferSenderTask(IInternalSIPCall callArgs, ISIPReferManager referManager, BaseTransferArgs args)
            : base(callArgs, referManager)
        {
            TransferArgs = args;
        }

        public override CallRequestTaskID Init()
        {
            // The ID uses the CSeq and CallID from the caller's args, not the values of the
            // request actually sent; true marks it as an outgoing request.
            RequestID = new CallRequestTaskID("REFER", TransferArgs.CSeq, TransferArgs.CallID, true);
            return RequestID;
        }

        protected override bool OnStart()
        {
            bool result = StartTransfer();
            // A subclass returns false when it cannot build or send the REFER; finishing here lets
            // the scheduler move on to the next task.
            if (result == false)
            {
                OnFinished();
            }

            return result;
        }

        protected bool SendRefer(SIPAddress referredBy, SIPAddress blindTarget, IBaseSIPCall attendedTarget)
        {
            ReferRequestArgs referArgs = new ReferRequestArgs();
            referArgs.TransferTarget = blindTarget;
            referArgs.AttendedTransferTarget = attendedTarget;
            referArgs.ReferredBy = referredBy;
            referArgs.Contact = Call.CreateLocalContact(referredBy.UserName);

            referArgs.DialogID = Call.DialogID;
            referArgs.TransportInfo = Call.BasicInfo.TransportInfo;

            bool sentFailure = false;

            lock (Call.Sync)
            {
                // Sending, registration and the subscription handoff run under Call.Sync, so a
                // response cannot be looked up before the task is in the container.
                ReferSendArgs sendingArgs = ReferSender.SendRefer(Call.BasicInfo.Owner, referArgs);
                if (sendingArgs != null)
                {
                    // Registered under the CSeq and CallID of the request just sent, because
                    // ScheduledReferManager looks responses up by exactly these two values.
                    CallRequestTaskID taskID = new CallRequestTaskID("REFER", sendingArgs.Request.CSeq.Value, sendingArgs.Request.CallID.Value, true);
                    Call.SIPRequestContainer.Add(taskID, this);
                    ReferManager.SetSubscription(sendingArgs.Subscription);
                }
                else sentFailure = true;
            }

            if (sentFailure)
            {
                OnFinished();
                return false;
            }

            return true;
        }

        public override void OnResponseReceived(ICallResponse response)
        {
            ReferResponseArgs args = response as ReferResponseArgs;
            if (args == null)
                return;

            lock (Call.Sync)
            {
                // Responses whose CSeq is not above the last one handled are dropped; with
                // CheckedLocalCSeq at 5, a response with CSeq 5 is ignored and one with 6 is
                // processed.
                if (ReferManager.CheckedLocalCSeq >= args.CSeq)
                    return;

                ReferManager.CheckedLocalCSeq = args.CSeq;
            }

            TransferResponseArgs responseArgs = TransferResponseArgs.CreateFromReferResponseArgs(Call.UserID, args);
            // The response is rewritten to carry the caller's CSeq and CallID, so
            // TransferResponseReceived handlers see the IDs they supplied.
            responseArgs.CSeq = TransferArgs.CSeq;
            responseArgs.CallID = TransferArgs.CallID;

            ReferManager.OnTransferResponseReceived(responseArgs);

            OnFinished();
        }
    }
}
