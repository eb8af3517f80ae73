using System;
using System.Net;

namespace Ozeki.Media
{
    /// <summary>
    /// RTPPacketArgs class. It contains the received rtp packet and the remote end point.
    /// </summary>
    public class RTPPacketArgs : EventArgs
    {
        /// <summary>
        /// Gets the packet we received.
        /// </summary>
        public RTPPacket RTPPacket { get; private set; }

        /// <summary>
        /// Gets the remote end point the packet received from.
        /// </summary>
        public IPEndPoint RemoteEndPoint { get; private set; }

        /// <summary>
        /// Initializes a new instance of RTPPacketArgs class.
        /// </summary>
        /// <param name="packet">The rtp packet we received.</param>
        /// <param name="remoteEndPoint">The remote end point that the packet received from.</param>
        public RTPPacketArgs(RTPPacket packet, IPEndPoint remoteEndPoint)
        {
            this.RTPPacket = packet;
            this.RemoteEndPoint = remoteEndPoint;
        }
    }
}
