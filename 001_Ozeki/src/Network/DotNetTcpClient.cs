using System;
using System.Net;
using System.Net.Sockets;
using Ozeki.Common;

using TransportType = Ozeki.Network.TransportType;

namespace Ozeki.Network
{
    /// <summary>
    /// Represents a TCP client based on TcpClient class
    /// </summary>
    public class DotNetTcpClient : ITransport
    {
        /// <summary>
        /// 4194304 bytes (4 MiB), used both for the read buffer and as the socket receive buffer
        /// size.
        /// </summary>
        internal const int RECEIVE_BUFFER_SIZE = 4194304;

        private TcpClient _tcpClient;
        private IPEndPoint _remoteEP;
        private byte[] _receiveBuffer;
        private int _receiveBufferLength;
        private bool _closed;

        /// <summary>
        /// Initializes a new instance of DotNetTcpClient class
        /// </summary>
        public DotNetTcpClient(string localAddress, int localPort)
        {
            LocalAddress = localAddress;
            LocalPort = localPort;
        }

        /// <summary>
        /// Binds the socket to the local endpoint; any failure, such as a port in use, returns
        /// false, and the factory reads that as "try another port".
        /// </summary>
        internal bool Init()
        {
            try
            {
                var localEP = IPEndPointResolver.CreateIPEndPoint(LocalAddress, LocalPort);
                _tcpClient = new TcpClient(localEP);
                _receiveBuffer = new byte[RECEIVE_BUFFER_SIZE];
                _receiveBufferLength = _receiveBuffer.Length;
                _tcpClient.Client.ReceiveBufferSize = RECEIVE_BUFFER_SIZE;
                return true;
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// Gets the address of the remote host to which this transport is connected.
        /// </summary>
        public string RemoteAddress { get; private set; }

        /// <summary>
        /// Gets the port of the remote host to which this transport is connected.
        /// </summary>
        public int RemotePort { get; private set; }

        /// <summary>
        /// Gets the local address of this transport.
        /// </summary>
        public string LocalAddress { get; private set; }

        /// <summary>
        /// Gets the local port of this transport.
        /// </summary>
        public int LocalPort { get; private set; }

        /// <summary>
        /// Gets the type of transport.
        /// </summary>
        public TransportType Protocol
        {
            get { return TransportType.Tcp; }
        }

        /// <summary>
        /// Gets whether this instance is connected or not.
        /// </summary>
        public bool IsConnected
        {
            // Throws a NullReferenceException if Init did not succeed.
            get { return _tcpClient.Connected; }
        }

        /// <summary>
        /// Gets the share mode of this transport.
        /// </summary>
        public TransportShareMode ShareMode
        {
            get { return TransportShareMode.Exclusive; }
        }

        /// <summary>
        /// Gets or sets a handler which create an IPacket from a byte array data and the delegate which packet sould be send.
        /// </summary>
        public EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketHandler { get; set; }

        /// <summary>Occurs when a packet received on this transport.</summary>
        public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketReceived;

        /// <summary>Occurs when the transport closed.</summary>
        public event EventHandler<EventArgs> Closed;

        /// <summary>
        /// Sends the packet on this transport.
        /// </summary>
        /// <param name="packet">The packet to send.</param>
        /// <param name="remoteEP">IPEndpoint of the remote host. If this transport is connected, value will be ignored.</param>
        public void Send(IPacket packet, IPEndPoint remoteEP = null)
        {
            try
            {
                // Send errors are swallowed, so callers get no sign that data was lost; remoteEP
                // is not used.
                _tcpClient.Client.Send(packet.Bytes);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Connects this transport to the remote host.
        /// </summary>
        public bool Connect(string remoteEndPoint, int remotePort)
        {
            try
            {
                RemoteAddress = remoteEndPoint;
                RemotePort = remotePort;
                // The resolved endpoint is used only to tag received packets; the connect below
                // resolves the host itself.
                _remoteEP = IPEndPointResolver.CreateIPEndPoint(remoteEndPoint, remotePort);
                _tcpClient.Connect(remoteEndPoint, remotePort);
                // Reading starts only after a successful connect; a failure on either step returns
                // false.
                BeginReceive();
                return true;
            }
            catch (Exception)
            { }
            return false;
        }

        private void BeginReceive()
        {
            try
            {
                // Reading is not restarted once Close has set _closed.
                if (!_closed)
                    _tcpClient.Client.BeginReceive(_receiveBuffer, 0, _receiveBufferLength, SocketFlags.None, ReceiveCallback, null);
            }
            catch (Exception)
            { }
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            int received = 0;
            try
            {
                // A failed EndReceive leaves received at 0 and ends the read loop, just as a
                // remote close does.
                received = _tcpClient.Client.EndReceive(ar);
            }
            catch (Exception)
            { }

            // On zero bytes or an error the read loop stops and the transport is closed, unless
            // Close has already run.
            if (received > 0)
            {
                // The data is copied out because the shared buffer is reused by the next receive.
                var packetData = new byte[received];
                Array.Copy(_receiveBuffer, 0, packetData, 0, received);
                OnPacketReceived(_remoteEP, packetData);
                // Listeners run before the next read starts, so a slow handler holds up further
                // reading.
                BeginReceive();
            }
            else if (!_closed)
            {
                Close();
            }
        }

        /// <summary>
        /// Closes this transport.
        /// </summary>
        public void Close()
        {
            try
            {
                // The flag is set before the socket closes, so a pending callback will not start
                // another read.
                _closed = true;
                // A timeout of 0 closes the socket at once, dropping any unsent data.
                _tcpClient.Client.Close(0);
            }
            catch (Exception)
            { }
            // Closed is raised even when closing the socket threw.
            OnClosed();
        }

        private void OnClosed()
        {
            var closed = Closed;
            if (closed != null)
                closed(this, EventArgs.Empty);
        }

        private void OnPacketReceived(IPEndPoint remoteEP, byte[] packet)
        {
            var args = new GenericEventArgs<OzTuple<IPEndPoint, byte[]>>(new OzTuple<IPEndPoint, byte[]>(remoteEP, packet));

            var packetReceived = PacketReceived;
            if (packetReceived != null)
                packetReceived(this, args);
        }
    }
}
