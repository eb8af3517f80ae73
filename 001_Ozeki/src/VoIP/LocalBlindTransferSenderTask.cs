/*
 * REFER task for a blind transfer of this call to a target given as a string. OnStart refuses if
 * the call is not in a call or is already Transferring. Otherwise it saves the current state,
 * switches to Transferring and passes BlindTransferArgs, stamped with the task's CSeq and call ID,
 * to the session. A failed transfer restores the saved state. A completed one sends BYE to end
 * this call.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class LocalBlindTransferSenderTask : AbstractLocalTransferTask
    {
        private string _target;
        private IByeManager _byeManager;

        public LocalBlindTransferSenderTask(IInternalLocalCall call, SessionReferManager session, ILocalReferManager referManager, string target, IByeManager byeSender) : base(call, session, referManager)
        {
            _target = target;
            _byeManager = byeSender;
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
            if (CallStateEx.IsInCall(Call.CallState) == false)
            {
                OnFinished();
                return false;
            }
            // A call that is already Transferring cannot start a second transfer.
            if (Call.CallState == CallState.Transferring)
            {
                OnFinished();
                return false;
            }

            StateBeforeTransfer = Call.CallState;
            // The state is set before the request goes to the session, so BlindTransferRequested
            // handlers already see Transferring. The change is announced afterwards.
            Call.CallStateManager.SetState(CallState.Transferring, 0, "Transferring", false);
            var args = new BlindTransferArgs(Call.Owner.ExtensionID, _target);
            args.CSeq = RequestID.CSeq;
            args.CallID = RequestID.CallID;
            Session.OnBlindTransferRequested(args);
            Call.CallStateManager.OnCallStateChanged();
            return true;
        }

        internal override void TransferStateChanged(TransferStateChangedEventArgs args)
        {
            base.TransferStateChanged(args);
            if(TransferStateEx.IsTransferFailed(args.TransferState))
            {
                // The failure's status code is passed along with the restored state.
                Call.CallStateManager.SetState(StateBeforeTransfer, args.StatusCode, "Transfer failed", true);
                OnFinished();
                return;
            }
            if (args.TransferState == TransferState.Completed)
            {
                _byeManager.SendBye();
                OnFinished();
                return;
            }
        }
    }
}
