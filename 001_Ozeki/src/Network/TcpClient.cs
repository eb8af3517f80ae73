using System;
using System.Net;
using Ozeki.Common;

using TransportType = Ozeki.Network.TransportType;

namespace Ozeki.Network
{
    /// <summary>
    /// Represents a TCP client based on ITransport class.
    /// </summary>
    public class TCPClient : ITCPClient
    {
        private ITransport transport;
        private TCPStream _stream;
        private object _sync;
        private ProtocolHandlerContainer _protocols;

        /// <summary>
        /// Gets whether this instance is connected or not.
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// Gets the address of the remote host to which this client is connected.
        /// </summary>
        public string RemoteAddress
        {
            get { return transport.RemoteAddress; }
        }

        /// <summary>
        /// Gets the port of the remote host to which this client is connected.
        /// </summary>
        public int RemotePort
        {
            get { return transport.RemotePort; }
        }

        /// <summary>
        /// Occurs when the client has been disconnected
        /// </summary>
        public event EventHandler Disconnected;

        internal TCPClient(ITransport paramtransport, bool isConnected, ProtocolHandlerContainer protocols)
        {
            _sync = new object();
            _stream = new TCPStream();
            _protocols = protocols;
            IsConnected = isConnected;
            transport = paramtransport;
            // Handlers are detached in CleanUp when the transport closes.
            transport.PacketReceived += Transport_PacketReceived;
            transport.Closed += Transport_Closed;
        }

        /// <summary>
        /// Connects to the remote host
        /// </summary>
        /// <param name="remoteHost">the host of the remote endpoint to which you intend to connect</param>
        /// <param name="remotePort">the port of the remote endpoint to which you intend to connect</param>
        public bool Connect(string remoteHost, int remotePort)
        {
            if (IsConnected)
                return false;

            bool result = transport.Connect(remoteHost, remotePort);
            // IsConnected follows the connect result; it is cleared when the transport closes.
            IsConnected = result;
            return result;
        }

        private void Transport_PacketReceived(object sender, GenericEventArgs<OzTuple<IPEndPoint, byte[]>> e)
        {
            // Appending and parsing run under one lock so data that arrives together is handled in
            // order.
            lock (_sync)
            {
                _stream.Write(e.Item.Item2);
                this.ProcessStream();
            }
        }

        private void Transport_Closed(object sender, EventArgs e)
        {
            IsConnected = false;
            OnDisconnected();
        }

        /// <summary>
        /// Parses every complete packet in the stream; bytes left over wait for the next receive.
        /// </summary>
        private void ProcessStream()
        {
            while (true)
            {
                var buff = _stream.Read();
                int remaining = buff.Length;
                IProtocolHandler handler = null;
                object packet = null;
                foreach (var protocol in _protocols.Protocols)
                {
                    // The first parser to return a packet wins. The remaining count comes from the
                    // last parser tried, even if none succeeded.
                    packet = protocol.ParsePacket(buff, out remaining);
                    if (packet != null)
                    {
                        handler = protocol;
                        break;
                    }
                }

                // Bytes consumed = total - remaining; e.g. 100 buffered, 30 remaining: the first 70
                // are dropped.
                int length = buff.Length - remaining;
                _stream.SetPosition(length);
                // The packet is handed on after the stream is trimmed, so ProcessPacket sees the
                // stream already advanced.
                if (handler != null)
                    handler.ProcessPacket(packet);

                if (handler == null || length <= 0 || remaining <= 0)
                    break;
            }
        }

        private void CleanUp()
        {
            transport.PacketReceived -= Transport_PacketReceived;
            transport.Closed -= Transport_Closed;
            _stream.Close();
        }

        private void OnDisconnected()
        {
            // Handlers are detached and the stream closed before subscribers hear of the
            // disconnect.
            CleanUp();

            var disconnected = Disconnected;
            if (disconnected != null)
                disconnected(this, EventArgs.Empty);
        }
    }
}
