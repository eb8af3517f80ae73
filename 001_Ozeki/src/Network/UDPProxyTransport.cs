/*
 * Acts as a UDP transport that never reads from its socket itself. Whoever owns the socket pushes
 * each datagram in through OnDataReceived, and the transport passes it to PacketReceived
 * subscribers. While there are no subscribers, it parks up to 100 datagrams in a queue that the
 * first subscriber drains. Sends go out through SendToAsync on the given socket, using send
 * arguments from a pool that SendCompleted hands back. Connect only records the remote endpoint
 * and asks ConnectionChanged listeners to accept it, and Close marks the transport closed so later
 * sends are refused.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Network
{
    internal class UDPProxyTransport : ITransport
    {
        ILog _logger;
        SocketEventArgsPool _eventArgsPool;
        /// <summary>
        /// Holds packets that arrived while PacketReceived had no subscriber. OnDataReceived caps
        /// it at 100 entries, and the first add to PacketReceived empties it.
        /// </summary>
        ConcurrentQueue<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> _receivedPackets;
        /// <summary>
        /// Close sets this to 1 through Interlocked.Exchange, and Send refuses to send once it is
        /// 1. Nothing resets it.
        /// </summary>
        int _closed = 0;

        public IPEndPoint LocalEndPoint { get; private set; }

        public Socket Socket { get; private set; }

        public event EventHandler<GenericEventArgs<ConnectionInformation>> ConnectionChanged;

        public IPEndPoint RemoteEndPoint { get; private set; }
        public EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketHandler { get; set; }

        public UDPProxyTransport(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, Socket socket)
        {
            _eventArgsPool = new SocketEventArgsPool(SendCompleted, 8192, 100, 0);
            _receivedPackets = new ConcurrentQueue<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>>();
            LocalEndPoint = localEndPoint;
            LocalAddress = localEndPoint.Address.ToString();
            LocalPort = localEndPoint.Port;

            RemoteEndPoint = remoteEndPoint;
            if (remoteEndPoint != null)
            {
                RemoteAddress = remoteEndPoint.Address.ToString();
                RemotePort = remoteEndPoint.Port;
                RemoteEndPoint = remoteEndPoint;
            }
            Socket = socket;
            
            _logger = LogManager.GetLogger("Network.UDP.Transport." + localEndPoint.ToString().Replace('.', '_'));
            LogManager.LogWithCode(_logger, 10000, "UDP");
        }

        public void OnDataReceived(EndPoint endPoint, byte[] buffer)
        {
            if (endPoint == null || buffer == null) return;

            if (Logger.Opened && LoggerEx.NetworkTraceLevelEnabled())
                LogManager.LogWithCode(_logger, 10011, Convert.ToBase64String(buffer));

            GenericEventArgs<OzTuple<IPEndPoint, byte[]>> e = new GenericEventArgs<OzTuple<IPEndPoint, byte[]>>(new OzTuple<IPEndPoint, byte[]>((IPEndPoint) endPoint, buffer));
            // The delegate is copied once, so a subscriber removed on another thread cannot null
            // it between the check and the call.
            var evt = packetReceived;

            if (evt != null)
                evt(this, e);
            else
            {
                // When nobody listens, only the first 100 waiting packets are kept. Anything that
                // arrives while the queue already holds 100 is discarded.
                if (_receivedPackets.Count < 100)
                {
                    _receivedPackets.Enqueue(e);
                }
            }
        }
        public string RemoteAddress { get; private set; }
        public string LocalAddress { get; private set; }
        public int LocalPort { get; private set; }
        public int RemotePort { get; private set; }
        public bool IsConnected { get; private set; }

        public TransportShareMode ShareMode
        {
            get { return TransportShareMode.Shared; }
        }

        public void Send(IPacket packet, IPEndPoint remoteEP = null)
        {
            if (_closed == 1)
            {
                LogManager.LogWithCode(_logger, 10005);
                return;
            }
            // Without a recorded remote endpoint nothing is sent, even when remoteEP is passed
            // explicitly, so Connect must have succeeded first.
            if (RemoteEndPoint == null)
            {
                LogManager.LogWithCode(_logger, 10004);
                return;
            }
            remoteEP = remoteEP ?? RemoteEndPoint;
            byte[] buffer = packet.Bytes;
            // These pooled args belong to this send until SendCompleted or the catch block below
            // hands them back to the pool.
            System.Net.Sockets.SocketAsyncEventArgs e = _eventArgsPool.CreateSendSocketEventArgs(buffer, remoteEP);

            if (Logger.Opened && LoggerEx.NetworkTraceLevelEnabled())
                LogManager.LogWithCode(_logger, 10008, Convert.ToBase64String(buffer));
            try
            {
                // SendToAsync returns false when it finished synchronously. In that case no
                // completion callback fires, so SendCompleted is called here to release the args.
                if (!Socket.SendToAsync(e))
                    SendCompleted(Socket, e);
            }
            catch (Exception ex)
            {
                _eventArgsPool.RemoveSendSocketEventArgs(e, true);
                LogManager.LogWithCode(_logger, 10112, ex.Message);
            }
        }

        void SendCompleted(object sender, SocketAsyncEventArgs e)
        {
            if (e.LastOperation != SocketAsyncOperation.SendTo)
                return;
            if (e.SocketError != SocketError.Success)
                LogManager.LogWithCode(_logger, 10009, e.BytesTransferred, e.SocketError);
            _eventArgsPool.RemoveSendSocketEventArgs(e, false);
        }

        public bool Connect(string remoteHost, int remotePort)
        {
            IPEndPoint oldEndPoint = null;
            if (RemoteEndPoint != null)
                oldEndPoint = new IPEndPoint(RemoteEndPoint.Address, RemoteEndPoint.Port);

            RemoteEndPoint = IPEndPointResolver.CreateIPEndPoint(remoteHost, remotePort);
            RemoteAddress = remoteHost;
            RemotePort = remotePort;
            // The outcome comes from note.Result, read after the ConnectionChanged handlers have
            // run. On false, all remote fields are cleared and IsConnected drops to false.
            ConnectionInformation note = new ConnectionInformation(oldEndPoint, RemoteEndPoint);
            var evt = ConnectionChanged;

            if (evt != null)
                evt(this, new GenericEventArgs<ConnectionInformation>(note));

            if (!note.Result)
            {
                RemoteEndPoint = null;
                RemoteAddress = null;
                RemotePort = 0;
                IsConnected = false;
                LogManager.LogWithCode(_logger, 10002, remoteHost, remotePort, "Connect failed");

                return false;
            }
            IsConnected = true;
            LogManager.LogWithCode(_logger, 10001, remoteHost, remotePort);

            return note.Result;
        }

        EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> packetReceived;

        public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketReceived
        {
            add
            {
                // The old delegate is captured before adding, so the backlog is flushed only when
                // the first subscriber arrives and not on every add. Later subscribers never see
                // the queued packets.
                var evt = packetReceived;
                packetReceived += value;
                if (evt == null)
                {
                    EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> handler = packetReceived;

                    GenericEventArgs<OzTuple<IPEndPoint, byte[]>> e;
                    while (_receivedPackets.TryDequeue(out e))
                        if (handler != null && e != null)
                            handler(this, e);
                }
            }
            remove { packetReceived -= value; }
        }

        public event EventHandler<EventArgs> Closed;

        public TransportType Protocol
        {
            get { return TransportType.Udp; }
        }

        public void Close()
        {
            // The socket came in from outside and is not released here. Close only disposes the
            // send pool and raises Closed, and it has no guard, so repeated calls repeat both
            // steps.
            Interlocked.Exchange(ref _closed, 1);
            _eventArgsPool.Dispose();
            LogManager.LogWithCode(_logger, 10006);
            var evt = Closed;

            if (evt != null)
                evt(this, EventArgs.Empty);
        }
    }
}
