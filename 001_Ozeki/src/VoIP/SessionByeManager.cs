using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Session side of the bye pair: SendBye hands the request straight to the receiver, and
    /// requests delivered to this object raise ByeReceived.
    /// </summary>
    public class SessionByeManager : IByeManager, IByeReceiver, ISIPReceiver<ByeRequestArgs, ByeResponseArgs>
    {
        private IByeReceiver _receiver;

        public SessionByeManager(IByeReceiver receiver)
        {
            _receiver = receiver;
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
            // Always reports success because delivery is an in-process call to the receiver, with
            // no network result to wait for.
            _receiver.OnRequestReceived(args);
            return true;
        }

        public void OnRequestReceived(ByeRequestArgs args)
        {
            var handler = ByeReceived;
            if (handler != null)
                handler(this, args);
        }

        public void OnResponseReceived(ByeResponseArgs args)
        {
        }
    }
}
