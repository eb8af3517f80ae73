using System;
using System.Linq;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Interface of STUN Class
    /// </summary>
    public interface INatTransport
    {
        /// <summary>
        /// Event raised when STUN packet received from Discovery STUN Server 
        /// </summary>
        event EventHandler<GenericEventArgs<byte[]>> StunPacketReceived;

        /// <summary>
        /// Sets STUN server address
        /// </summary>
        /// <param name="remoteEndPoint">Remote end point of STUN server</param>
        void SetStunServerAddress(IPEndPoint remoteEndPoint);

        /// <summary>
        /// Sends a BindingRequest to STUN server
        /// </summary>
        /// <param name="message"></param>
        void SendStunRequest(StunMessage message);
    }
}
