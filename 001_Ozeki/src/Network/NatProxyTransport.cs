/*
 * Wraps two transports, one for ordinary traffic and one only for STUN, behind a single transport
 * interface. Packets from the main transport are re-raised as PacketReceived, and packets from the
 * STUN transport as StunPacketReceived carrying only the payload bytes. Address, port, connection,
 * send and connect calls all go to the main transport. STUN requests leave only through the second
 * one. Close only detaches the three handlers and does not close either inner transport.
 */
using Ozeki.Common;
using System;
using System.Net;

namespace Ozeki.Network
{
    internal class NatProxyTransport : ITransport, INatTransport
    {
        private ITransport transport;
        private ITransport stunTransport;

        public NatProxyTransport(ITransport transport, ITransport stunTransport)
        {
            this.transport = transport;
            this.stunTransport = stunTransport;
            // These three subscriptions are the ones Close removes, so once Close runs, neither
            // inner transport raises events through this object.
            this.stunTransport.PacketReceived += StunTransport_PacketReceived;
            this.transport.PacketReceived += Transport_PacketReceived;
            this.transport.Closed += Transport_Closed;
        }

        public string RemoteAddress
        {
            get
            {
                return transport.RemoteAddress;
            }
        }

        public string LocalAddress
        {
            get
            {
                return transport.LocalAddress;
            }
        }

        public int LocalPort
        {
            get
            {
                return transport.LocalPort;
            }
        }

        public int RemotePort
        {
            get
            {
                return transport.RemotePort;
            }
        }

        public bool IsConnected
        {
            get
            {
                return transport.IsConnected;
            }
        }

        public TransportShareMode ShareMode
        {
            get
            {
                return transport.ShareMode;
            }
        }

        public void Send(IPacket packet, IPEndPoint remoteEP = null)
        {
            transport.Send(packet, remoteEP);
        }

        public bool Connect(string remoteEndPoint, int remotePort)
        {
            return transport.Connect(remoteEndPoint, remotePort);
        }

        public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketReceived;

        public event EventHandler<EventArgs> Closed;

        public TransportType Protocol
        {
            get
            {
                return transport.Protocol;
            }
        }

        public EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketHandler
        {
            get
            {
                return transport.PacketHandler;
            }
            set
            {
                // The handler is set on the main transport only, so it never sees traffic arriving
                // on the STUN transport.
                transport.PacketHandler = value;
            }
        }

        private void Transport_PacketReceived(object sender, GenericEventArgs<OzTuple<IPEndPoint, byte[]>> e)
        {
            OnPacketReceived(e);
        }

        private void StunTransport_PacketReceived(object sender,GenericEventArgs<OzTuple<IPEndPoint, byte[]>> e)
        {
            // Only the payload (Item2) is passed on, and the source endpoint in Item1 is dropped,
            // so listeners cannot tell which address answered.
            OnStunPacketReceived(e.Item.Item2);
        }

        public void Close()
        {
            stunTransport.PacketReceived -= StunTransport_PacketReceived;
            transport.PacketReceived -= Transport_PacketReceived;
            transport.Closed -= Transport_Closed;
        }

        private void Transport_Closed(object sender, EventArgs e)
        {
            // Only the main transport's Closed is forwarded; a close of the STUN transport goes
            // unnoticed here.
            Closed?.Invoke(this, e);
        }

        private void OnPacketReceived(GenericEventArgs<OzTuple<IPEndPoint, byte[]>> e)
        {
            PacketReceived?.Invoke(this, e);
        }

        private void OnStunPacketReceived(byte[] e)
        {
            StunPacketReceived?.Invoke(this, new GenericEventArgs<byte[]>(e));
        }

        public event EventHandler<GenericEventArgs<byte[]>> StunPacketReceived;

        /// <summary>
        /// Unlike NatTransport, STUN traffic is told apart by which transport it arrives on, not by
        /// source endpoint, so the address is not needed.
        /// </summary>
        public void SetStunServerAddress(IPEndPoint remoteEndPoint)
        {
            //NOP
        }

        public void SendStunRequest(StunMessage message)
        {
            StunPacket stunPacket = new StunPacket(message);
            // No endpoint is passed, so the destination is whatever the STUN transport itself uses
            // by default.
            stunTransport.Send(stunPacket);
        }
    }
}
