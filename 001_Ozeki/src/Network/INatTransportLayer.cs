using System;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Interface that defines message serialization and deserialization that provides
    /// messages to TURN Transport Layer as well as event of incoming messages
    /// </summary>
    public interface INatTransportLayer
    {
        /// <summary>
        /// Event raised when a new message has been received
        /// </summary>
        event EventHandler<GenericEventArgs<StunMessage>> MessageReceived;

        /// <summary>
        /// Sends a message via the layer
        /// </summary>
        /// <param name="request">Message to send</param>
        void SendMessage(StunMessage request);

        /// <summary>
        /// Closes the NAT Transport Layer
        /// </summary>
        void Close();
    }
}
