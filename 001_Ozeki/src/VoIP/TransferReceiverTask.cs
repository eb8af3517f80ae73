/*
 * Handles one incoming REFER on a call. OnStart raises the blind or attended request through the
 * refer manager; the application answers with AcceptTransfer, RejectTransfer or
 * SendTransferResponse, which the manager routes back to OnResponseReceived. SendReferResponse
 * then sends the SIP response, passes any resulting subscription to the manager, moves the call to
 * Transferring and finishes the task.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;

    internal class TransferReceiverTask : AbstractSIPTransferTask
    {
        private ReferRequestArgs _args;

        public TransferReceiverTask(IInternalSIPCall callArgs, ISIPReferManager referManager, ReferRequestArgs args)
            : base(callArgs, referManager)
        {
            _args = args;
        }

        public override CallRequestTaskID Init()
        {
            // False marks it as incoming, matching the ID that
            // ScheduledReferManager.SendReferResponse builds.
            RequestID = new CallRequestTaskID("REFER", _args.CSeq, _args.CallID, false);
            return RequestID;
        }

        protected override bool OnStart()
        {
            if (_args.TransferType == TransferType.BlindTransfer)
            {
                LogManager.LogWithCode(this.Logger, 70061, _args.ReferredBy, _args.TransferTarget);

                ReferManager.OnBlindTransferRequested(_args.ReferredBy, _args.TransferTarget);

                // True keeps the task open until the application responds.
                return true;
            }
            else if (_args.TransferType == TransferType.AttendedTransfer)
            {
                LogManager.LogWithCode(this.Logger, 70061, _args.ReferredBy, _args.AttendedTransferTarget);

                ISessionCall sessionCall = null; 
                if (_args.AttendedTransferTarget != null)
                {
                    sessionCall = _args.AttendedTransferTarget as ISessionCall;
                    // A target present but not an ISessionCall gets 403 and the task ends; an
                    // absent target is passed on as null.
                    if (sessionCall == null)
                    {
                        RejectTransfer();
                        return false;
                    }
                }

                ReferManager.OnAttendedTransferRequested(_args.ReferredBy, sessionCall, _args.AttendedTransferTargetDialogID, _args.TransferTarget);

                return true;
            }

            // Any other transfer type ends the task without a response.
            OnFinished();
            return false;
        }

        public override void OnResponseReceived(ICallResponse response)
        {
            TransferResponseArgs args = response as TransferResponseArgs;
            if (args == null)
                return;

            SendReferResponse(args);
        }

        private void RejectTransfer(int statusCode = 403)
        {
            TransferResponseArgs response = TransferResponseArgs.CreateFromStatusCode(null, statusCode, 200);
            SendReferResponse(response);
        }

        private void SendReferResponse(TransferResponseArgs e)
        {
            bool sendingFailure = false;
            lock (Call.Sync)
            {
                // The response is built against the original request, so it carries that request's
                // dialog data.
                ReferResponseArgs args = e.ToReferResponseArgs(_args);
                args.Contact = Call.CreateLocalContact(e.OwnerID);

                args.TransportInfo = Call.BasicInfo.TransportInfo;
                args.DialogID = Call.DialogID;
                args.Owner = Call.BasicInfo.Owner;

                Subscription subscription = ReferSender.SendReferResponse(args);
                // A returned subscription means the response opened a NOTIFY subscription, so the
                // call moves to Transferring, with handlers told after the lock is released.
                if (subscription != null)
                {
                    ReferManager.SetSubscription(subscription);

                    Call.CallStateManager.SetState(CallState.Transferring, 0, "Transferring", false);
                    sendingFailure = true;
                }
            }

            if (sendingFailure)
                Call.CallStateManager.OnCallStateChanged();

            // The task finishes after any response, accepted or not.
            OnFinished();
        }
    }
}
