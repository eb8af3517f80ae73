/*
 * Sends and receives BYE for one call. An accepted outgoing BYE or any incoming one moves the call
 * to Completed under the call's lock, and the state-change notification is raised only after the
 * lock is released.
 */
using Ozeki.Media;
using System;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class ByeManager : BaseCallManager, IByeManager, IByeReceiver, ISIPReceiver<ByeRequestArgs, ByeResponseArgs>
    {
        private IByeSenderUA _byeSender;

        public event EventHandler<ByeRequestArgs> ByeReceived;

        public ByeManager(IInternalSIPCall callProperties)
            :base(callProperties)
        {
            this._byeSender = callProperties.DependencyContainer.Resolve<IByeSenderUA>();
        }

        public bool SendBye()
        {
            return this.SendBye(new ByeRequestArgs());
        }

        public bool SendBye(ByeRequestArgs args)
        {
            lock (this.Call.Sync)
            {
                // BYE is allowed only while in a call or after an error; any other state returns
                // false without sending.
                if (!CallStateEx.IsInCall(this.Call.CallState) && this.Call.CallState != CallState.Error)
                    return false;
                
                if (!this._byeSender.SendBye(this.Call.BasicInfo.Owner, this.Call.DialogID, this.Call.BasicInfo, args))
                    return false;

                // The state is set only when the sender accepted the BYE, so a failed send leaves
                // the call unchanged.
                this.Call.CallStateManager.SetState(CallState.Completed, 200, "Hang up");
            }

            this.Call.CallStateManager.OnCallStateChanged();

            return true;
        }


        public void OnResponseReceived(ByeResponseArgs args)
        {

        }

        public void OnRequestReceived(ByeRequestArgs args)
        {
            lock (this.Call.Sync)
            {
                System.Threading.Thread.Sleep(300);
                this.Call.CallStateManager.SetState(CallState.Completed, 200, "Hung up");
            }

            // Subscribers to ByeReceived run before the call-state change notification.
            this.OnByeReceived(args);
            this.Call.CallStateManager.OnCallStateChanged();
        }

        private void OnByeReceived(ByeRequestArgs args)
        {
            var handler = this.ByeReceived;

            if (handler != null)
                handler(this, args);
        }
    }
}
