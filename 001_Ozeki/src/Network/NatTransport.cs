using Ozeki.Common;
using System;
using System.Net;

namespace Ozeki.Network
{
    /// <summary>
    /// A transport class that can be used to talk with a UDP STUN server
    /// </summary>
    public class NatTransport : ITransport, INatTransport
    {
        /// <summary>
        /// The original transport that this transport is based on.
        /// </summary>
        public ITransport Transport { get; private set; }

        /// <summary>
        /// Returns the stun server address if there is one.
        /// </summary>
        public IPEndPoint StunServerAddress { get; private set; }

        /// <summary>
        /// Raised when a stun packet is received.
        /// </summary>
        public event EventHandler<GenericEventArgs<byte[]>> StunPacketReceived;

        /// <summary>
        /// Initializes a new instance of the <c>NatTransport</c> class.
        /// </summary>
        /// <param name="transport">The transport that will be wrapped.</param>
        public NatTransport(ITransport transport)
        {
            Transport = transport;
            Transport.PacketReceived += Transport_PacketReceived;
            Transport.Closed += Transport_Closed;
        }

        /// <summary>
        /// Returns the remote address of the transport.
        /// </summary>
        public string RemoteAddress
        {
            get { return Transport.RemoteAddress; }
        }

        /// <summary>
        /// Returns the local address of the transport.
        /// </summary>
        public string LocalAddress
        {
            get { return Transport.LocalAddress; }
        }

        /// <summary>
        /// Returns the port the transport is bound to.
        /// </summary>
        public int LocalPort
        {
            get { return Transport.LocalPort; }
        }

        /// <summary>
        /// Returns the remote port.
        /// </summary>
        public int RemotePort
        {
            get { return Transport.RemotePort; }
        }

        /// <summary>
        /// Returns if the transport is connected.
        /// </summary>
        public bool IsConnected
        {
            get { return Transport.IsConnected; }
        }

        /// <summary>
        /// Returns how this transport wants to share the port it is bound to.
        /// </summary>
        public TransportShareMode ShareMode
        {
            get { return Transport.ShareMode; }
        }

        /// <summary>
        /// Sends a packet to the given remote end point.
        /// </summary>
        public void Send(IPacket packet, IPEndPoint remoteEP = null)
        {
            Transport.Send(packet, remoteEP);
        }

        /// <summary>
        /// Connects to the destination if this is a connection oriented transport.
        /// </summary>
        public bool Connect(string remoteEndPoint, int remotePort)
        {
            return Transport.Connect(remoteEndPoint, remotePort);
        }

        /// <summary>
        /// Raised when a packet is received.
        /// </summary>
        public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketReceived;

        /// <summary>
        /// Raised when the transport is closed.
        /// </summary>
        public event EventHandler<EventArgs> Closed;

        /// <summary>
        /// Returns the protocol that this transport uses.
        /// </summary>
        public TransportType Protocol
        {
            get { return Transport.Protocol; }
        }

        /// <summary>
        /// Gets or sets the packet handler.
        /// </summary>
        public EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketHandler
        {
            get
            {
                return Transport.PacketHandler;
            }

            set
            {
                Transport.PacketHandler = value;
            }
        }

        /// <summary>
        /// Raised when a packet is received, which is not of STUN type.
        /// </summary>
        private void Transport_PacketReceived(object sender, GenericEventArgs<OzTuple<IPEndPoint, byte[]>> e)
        {
            // Until a server address is set, every packet, even a STUN one, is treated as ordinary
            // traffic.
            if (StunServerAddress == null)
            {
                OnPacketReceived(e);
                return;
            }

            IPEndPoint ep = e.Item.Item1;
            // A match requires both address and port to be equal; content is never checked, so all
            // packets from that endpoint go to the STUN event.
            if (StunServerAddress.Equals(ep))
            {
                OnStunPacketReceived(e.Item.Item2);
            }
            else
            {
                OnPacketReceived(e);
            }
        }

        /// <summary>
        /// Closes the transport.
        /// </summary>
        public void Close()
        {
            // The wrapped transport stays open; only this wrapper stops listening.
            Transport.PacketReceived -= Transport_PacketReceived;
            Transport.Closed -= Transport_Closed;
        }

        /// <summary>
        /// Raised when the transport is closed.
        /// </summary>
        private void Transport_Closed(object sender, EventArgs e)
        {
            // Copying the delegate first means a handler removed on another thread cannot cause a
            // null call.
            var Closed = this.Closed;
            if (Closed != null)
            {
                Closed(this, e);
            }
        }

        /// <summary>
        /// Safely invokes PacketReceived event.
        /// </summary>
        private void OnPacketReceived(GenericEventArgs<OzTuple<IPEndPoint, byte[]>> e)
        {
            var PacketReceived = this.PacketReceived;
            if (PacketReceived != null)
            {
                PacketReceived(this, e);
            }
        }

        /// <summary>
        /// Safely raises the StunPacketReceived event.
        /// </summary>
        private void OnStunPacketReceived(byte[] e)
        {
            var StunPacketReceived = this.StunPacketReceived;
            if (StunPacketReceived != null)
            {
                StunPacketReceived(this, new GenericEventArgs<byte[]>(e));
            }
        }

        /// <summary>
        /// Sets the stun server address.
        /// </summary>
        /// <param name="remoteEndPoint">The detected remote end point of the stun server</param>
        public void SetStunServerAddress(IPEndPoint remoteEndPoint)
        {
            this.StunServerAddress = remoteEndPoint;
        }

        /// <summary>
        /// Sends a stun request if a STUN server was discovered
        /// </summary>
        /// <param name="message"></param>
        public void SendStunRequest(StunMessage message)
        {
            // Requests are dropped silently until SetStunServerAddress has been called.
            if (StunServerAddress == null)
            {
                return;
            }

            if (!Transport.IsConnected)
            {
                // The result of Connect is ignored, and the send goes ahead either way.
                Transport.Connect(StunServerAddress.Address.ToString(), StunServerAddress.Port);
            }

            StunPacket packet = new StunPacket(message);
            Transport.Send(packet, StunServerAddress);
        }
    }
}
