using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Layer for transporting messages between NAT clients/servers.
    /// </summary>
    internal class NatTransportLayer : AbstractNatTransportLayer
    {
        /// <summary>
        /// Transport layer over a plain ITransport; every received packet is tried as a STUN
        /// message.
        /// </summary>
        private ITransport _transport;

        /// <summary>
        /// Constructs a NatTransportLayer
        /// </summary>
        /// <param name="localEndPoint">Bind to this endpoint.</param>
        /// <param name="transport">Interface that provides network services.</param>
        public NatTransportLayer(IPEndPoint localEndPoint, ITransport transport)
            : base(localEndPoint)
        {
            _transport = transport;
            _transport.PacketReceived += Transport_PacketReceived;
        }

        private void Transport_PacketReceived(object sender, GenericEventArgs<OzTuple<IPEndPoint,byte[]>> e)
        {
            // Only the payload is used; the sender's end point in Item1 is ignored.
            StunMessage stunMessage = ParsePacket(e.Item.Item2);
            if (stunMessage == null)
                return;
            
            // Raise event
            OnMessageReceived(stunMessage);
        }

        public override void SendMessage(StunMessage request)
        {
            StunPacket stunPacket = new StunPacket(request);
            // No destination end point is given, so the packet goes to whatever remote end point
            // the transport is connected to.
            _transport.Send(stunPacket, null);
        }

        /// <summary>
        /// Only detaches the handler; the transport is owned and closed elsewhere.
        /// </summary>
        public override void Close()
        {
            _transport.PacketReceived -= Transport_PacketReceived;
        }
    }
}
