using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Ends a call locally: changes the call state under the call lock and then tells the paired
    /// session manager, which raises its own ByeReceived.
    /// </summary>
    public class LocalByeManager : BaseLocalCallManager, IByeManager, IByeReceiver, ISIPReceiver<ByeRequestArgs, ByeResponseArgs>
    {
        public SessionByeManager Session { get; private set; }

        public LocalByeManager(IInternalLocalCall call)
            : base(call)
        {
            Session = new SessionByeManager(this);
        }

        /// <summary>
        /// This event is raised when the bye request is received over the network
        /// </summary>
        public event EventHandler<ByeRequestArgs> ByeReceived;

        /// <summary>
        /// Sends bye request
        /// </summary>
        /// <returns>True if bye request is sent successfully, false otherwise</returns>
        public bool SendBye()
        {
            return SendBye(new ByeRequestArgs());
        }

        /// <summary>
        /// Sends bye request
        /// </summary>
        /// <param name="args">Bye request</param>
        /// <returns>True if bye request is sent successfully, false otherwise</returns>
        public bool SendBye(ByeRequestArgs args)
        {
            lock (Call.Sync)
            {
                // Only a call that is in progress can be hung up; otherwise nothing changes and
                // false is returned.
                if (CallStateEx.IsInCall(Call.CallState) == false)
                    return false;
                // An empty or null reason falls back to a fixed text, so the completed state
                // always carries a reason.
                string reason = !string.IsNullOrEmpty(args.Reason) ? args.Reason : "Hung up";
                Call.CallStateManager.SetState(CallState.Completed, 200, reason, false);
            }
            // Notification and the state-changed event run outside the lock so handlers cannot
            // deadlock on Call.Sync.
            Session.OnRequestReceived(args);
            Call.CallStateManager.OnCallStateChanged();
            return true;
        }

        public void OnRequestReceived(ByeRequestArgs args)
        {
            if (CallStateEx.IsInCall(Call.CallState) == false)
                return;
            Call.CallStateManager.SetState(CallState.Completed, 0, "Hung up", true);
            OnByeReceived(args);
            // A ByeReceived handler may have detached the call, so it is checked again before
            // raising the state change.
            if (Call == null)
                return;
            Call.CallStateManager.OnCallStateChanged();
        }

        public void OnResponseReceived(ByeResponseArgs args)
        {
        }

        private void OnByeReceived(ByeRequestArgs args)
        {
            var handler = ByeReceived;
            if (handler != null)
                handler(this, args);
        }
    }
}
