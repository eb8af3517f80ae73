using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Session side of the cancel pair: SendCancel passes the request directly to the receiver, and
    /// requests delivered here raise CancelReceived.
    /// </summary>
    public class SessionCancelManager : ICancelManager, ICancelReceiver, ISIPReceiver<CancelRequestArgs, CancelResponseArgs>
    {
        private ICancelReceiver _receiver;

        public SessionCancelManager(ICancelReceiver receiver)
        {
            _receiver = receiver;
        }

        /// <summary>
        /// This event is raised when the cancel request is received over the network
        /// </summary>
        public event EventHandler<CancelRequestArgs> CancelReceived;

        /// <summary>
        /// Sends cancel request
        /// </summary>
        /// <returns>True if cancel request is sent successfully, false otherwise</returns>
        public bool SendCancel()
        {
            return SendCancel(new CancelRequestArgs());
        }

        /// <summary>
        /// Sends cancel request
        /// </summary>
        /// <param name="args">Cancel request</param>
        /// <returns>True if cancel request is sent successfully, false otherwise</returns>
        public bool SendCancel(CancelRequestArgs args)
        {
            // Returns true unconditionally; the receiver's outcome is not checked and any
            // exception it throws propagates to the caller.
            _receiver.OnRequestReceived(args);
            return true;
        }

        public void OnRequestReceived(CancelRequestArgs args)
        {
            var handler = CancelReceived;
            if (handler != null)
                handler(this, args);
        }

        public void OnResponseReceived(CancelResponseArgs args)
        {
        }
    }
}
