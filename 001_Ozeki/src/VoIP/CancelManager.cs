/*
 * Cancels an outgoing call that is still being set up and records an incoming CANCEL, and both end
 * in Cancelled with status 487. The state is set under the call's lock and the change is announced
 * after the lock is released.
 */
using System;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class CancelManager : BaseCallManager, ICancelManager, ICancelReceiver, ISIPReceiver<CancelRequestArgs, CancelResponseArgs>
    {
        private ICancelSenderUA _cancelSender;

        public event EventHandler<CancelRequestArgs> CancelReceived;

        public CancelManager(IInternalSIPCall args)
            : base(args)
        {
            _cancelSender = args.DependencyContainer.Resolve<ICancelSenderUA>();
        }

        public bool SendCancel()
        {
            return SendCancel(new CancelRequestArgs());
        }

        public bool SendCancel(CancelRequestArgs args)
        {
            // Incoming calls cannot be cancelled from this side; only this side's own pending
            // INVITE is a target.
            if (Call.BasicInfo.IsIncoming)
                return false;

            lock (Call.Sync)
            {
                if (!CallStateEx.IsPendingCall(this.Call.CallState))
                    return false;

                // The CANCEL targets the transaction of the initial INVITE, which
                // InitialInviteSenderTask records when it sends it; without it there is nothing to
                // cancel.
                if (this.Call.InitialInviteTransactionID == null)
                    return false;

                LogManager.LogWithCode(this.Call.Logger, 70004);

                if (!_cancelSender.SendCancel(this.Call.InitialInviteTransactionID, args))
                    return false;

                this.Call.CallStateManager.SetState(CallState.Cancelled, 487, "Cancelled");
            }

            this.Call.CallStateManager.OnCallStateChanged();

            return true;
        }

        public void OnResponseReceived(CancelResponseArgs args)
        {
        }


        public void OnRequestReceived(CancelRequestArgs args)
        {
            lock (Call.Sync)
            {
                // An incoming CANCEL sets the state without checking the current one.
                this.Call.CallStateManager.SetState(CallState.Cancelled, 487, "Cancelled");
            }

            this.OnCancelReceived(args);
            this.Call.CallStateManager.OnCallStateChanged();
        }

        private void OnCancelReceived(CancelRequestArgs args)
        {
            var handler = this.CancelReceived;

            if (handler != null)
                handler(this, args);
        }
    }
}
