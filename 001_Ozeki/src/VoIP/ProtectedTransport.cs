/*
 * Implements ITransport without moving any data: Send discards packets, Connect only records the
 * remote endpoint and reports success, and this class never raises its events.
 * ProtectedTransportFactory returns it whenever its signature check has not passed.
 */
using System;
using System.Net;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class ProtectedTransport : ITransport
    {
        public ProtectedTransport(string localAddress, int localPort, TransportType protocolType)
        {
            LocalAddress = localAddress;
            LocalPort = localPort;
            Protocol = protocolType;

        }

        public string RemoteAddress
        {
            get;
            private set;
        }

        public string LocalAddress
        {
            get;
            private set;
        }

        public int LocalPort
        {
            get;
            private set;
        }

        public int RemotePort
        {
            get;
            private set;
        }

        /// <summary>
        /// Never assigned, so it always reads false; ShareMode likewise keeps its default value.
        /// </summary>
        public bool IsConnected
        {
            get;
            private set;
        }

        public TransportShareMode ShareMode
        {
            get;
            private set;
        }

        /// <summary>
        /// Packets are discarded and nothing reaches the network.
        /// </summary>
        public void Send(IPacket packet, IPEndPoint remoteEP = null)
        { }

        public bool Connect(string remoteEndPoint, int remotePort)
        {
            RemoteAddress = remoteEndPoint;
            RemotePort = remotePort;
            // Always succeeds without any network activity.
            return true;
        }

        /// <summary>
        /// Declared for the interface but never raised in this class.
        /// </summary>
        public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketReceived;

        public event EventHandler<System.EventArgs> Closed;

        public TransportType Protocol { get; private set; }

        /// <summary>
        /// The sip client core uses this property for registering itself as packet handler for the transport.
        /// No need of external modification, can use it for debugging purpose.
        /// </summary>
        public EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketHandler { get; set; }
    }
}
