/*
 * A UDP transport factory that shares each bound local port among many transports, one per remote
 * peer. Sockets are pooled by port in _socketPool, and each socket has a Token in _tokens holding
 * its receive event args, a transport count and an optional listen callback. CreateTransport and
 * ListenPort bind or reuse a socket and start its receive loop; ReceiveCompleted copies each
 * datagram out, finds or creates the matching transport and re-arms the receive. RemoveSocket
 * closes and unpools a socket once its token has no transports and no callback, which
 * RemoveTransport and UnsubscribeListenPort both rely on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Hands out UDP transports that share one pooled socket per local port. Incoming datagrams are
    /// routed to a transport by a key of the remote and local endpoint hash codes, and a datagram
    /// from an unseen remote peer creates a new transport for it.
    /// </summary>
    public class UDPProxyTransportFactory : BaseTransportFactory
    {
        /// <summary>
        /// 4194304 bytes, passed to SocketFactory as the buffer size of every socket this factory
        /// binds.
        /// </summary>
        private const int MAX_BUFFER_SIZE = 4194304; // 4 MB
        /// <summary>
        /// Transports with a known remote endpoint, keyed by remote hash * 31 + local hash.
        /// Transports made by CreateTransport(Socket) start with a null remote and only enter here
        /// when their ConnectionChanged event fires.
        /// </summary>
        private ConcurrentDictionaryEx<int, UDPProxyTransport> _proxyTransports;
        /// <summary>
        /// Port to socket. A failed bind stores null here, and CreateSocket's update delegate later
        /// replaces that null with a new socket.
        /// </summary>
        private ConcurrentDictionaryEx<int, Socket> _socketPool;
        /// <summary>
        /// Each token's lock guards setting or clearing its callback and removing the token.
        /// </summary>
        private ConcurrentDictionaryEx<Socket, Token> _tokens; // socket, token
        private SocketEventArgsPool _pool;
        private IPEndPoint _localIPEndPoint;
        private ILog _logger;

        private IEnumerable<int> reservedPorts;

        public UDPProxyTransportFactory(string localAddress, int portRangeMinimum, int portRangeMaximum) :
            base(localAddress, portRangeMinimum, portRangeMaximum)
        {
            // Every receive event args from this pool reports completion to ReceiveCompleted, so
            // all pooled sockets share one receive handler.
            _pool = new SocketEventArgsPool(ReceiveCompleted);
            // Used by CreateToken as the starting endpoint of each socket's receive event args.
            _localIPEndPoint = IPEndPointResolver.CreateIPEndPoint(localAddress);
            _tokens = new ConcurrentDictionaryEx<Socket, Token>();
            _proxyTransports = new ConcurrentDictionaryEx<int, UDPProxyTransport>();
            _socketPool = new ConcurrentDictionaryEx<int, Socket>();
            reservedPorts = new List<int>();
            _logger = LogManager.GetLogger("Network.UDP.TransportFactory");

            LogManager.LogWithCode(_logger, 10100, localAddress);
        }

        public override IEnumerable<int> ReservedPorts
        {
            get
            {
                return reservedPorts;
            }
        }

        public override TransportType TransportType
        {
            get
            {
                return TransportType.Udp;
            }
        }

        public override ITransport CreateTransport(bool evenPort)
        {
            // With MinPort 10000 and MaxPort 10010 this is 20, and the pre-decrement allows at
            // most 19 tries. With MaxPort equal to MinPort no port is tried, and the log reports
            // port 0.
            int attempts = (MaxPort - MinPort) * 2;
            ITransport transport = null;
            int localPort = 0;
            while (--attempts > 0)
            {
                localPort = NextPort(evenPort);
                // Port sharing is on, so a port already in the pool yields its existing socket and
                // a non-null transport.
                transport = CreateTransport(localPort);
                if (transport != null)
                    break;
            }
            if (transport == null)
            {
                LogManager.LogWithCode(_logger, 10108, localPort);
            }
            return transport;
        }

        public override ITransport CreateTransport(int localPort)
        {
            Socket socket;
            // socketAdded is true only when this call bound a new socket; a reused pooled socket
            // gives false.
            bool socketAdded = CreateSocket(localPort, true, out socket);
            if (socket == null)
            {
                return null;
            }
            // The transport is created first so the token's count is above zero before receiving
            // starts and ReceiveCompleted keeps re-arming.
            UDPProxyTransport transport = CreateTransport(socket);
            // A reused socket had its receive loop started by the call that bound it.
            if (socketAdded)
                ListenSocket(socket, localPort);
            return transport;
        }

        public override bool ListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
        {
            Socket socket;
            bool socketAdded = CreateSocket(port, true, out socket);

            if (socket == null)
            {
                LogManager.LogWithCode(_logger, 10102, port, "Cannot create socket");
                return false;
            }

            Token token;
            // One callback per socket: a second listener on the same port gets false and the first
            // stays attached.
            if (_tokens.TryGetValue(socket, out token))
            {
                lock (token)
                {
                    if (token.Callback != null)
                        return false;
                    else
                        token.Callback = callback;
                }
            }

            // For a socket that was already pooled, the callback is still stored when its slot was
            // free, yet false is returned.
            if (socketAdded)
                return ListenSocket(socket, port);

            LogManager.LogWithCode(_logger, 10102, port, "Socket add");
            return false;
        }

        /// <summary>
        /// RemoveSocket succeeds at once only when the socket has no transports and no callback.
        /// Otherwise the callback must match; it is cleared and removal retried, and Success is
        /// returned even if live transports keep the socket open. A pooled null socket from a
        /// failed bind counts as Success.
        /// </summary>
        public override UnsubscribePortResult UnsubscribeListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
        {
            try
            {
                Socket socket;
                if (_socketPool.TryGetValue(port, out socket))
                {
                    if (socket == null)
                        return UnsubscribePortResult.Success;

                    if (RemoveSocket(socket))
                    {
                        LogManager.LogWithCode(_logger, 10103, port);
                        return UnsubscribePortResult.Success;
                    }

                    Token token;
                    if (_tokens.TryGetValue(socket, out token))
                    {
                        lock (token)
                        {
                            if (token.Callback != callback)
                                return UnsubscribePortResult.NotSuccess;

                            token.Callback = null;
                            RemoveSocket(socket);
                            LogManager.LogWithCode(_logger, 10103, port);
                            return UnsubscribePortResult.Success;
                        }
                    }
                }
                else
                {
                    LogManager.LogWithCode(_logger, 10104, port);
                    return UnsubscribePortResult.NotContains;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogWithCode(_logger, 10112, ex.Message);
                return UnsubscribePortResult.Error;
            }
            return UnsubscribePortResult.NotSuccess;
        }

        /// <summary>
        /// Transports of any other type are ignored.
        /// </summary>
        public override void Remove(ITransport transport)
        {
            UDPProxyTransport proxyTransport = transport as UDPProxyTransport;
            if (proxyTransport == null)
                return;

            RemoveTransport(proxyTransport);
        }

        /// <summary>
        /// Closes every socket that has a token and ignores errors; the dictionaries and tokens are
        /// left as they are.
        /// </summary>
        public override void Close()
        {
            foreach (KeyValuePair<Socket, Token> token in _tokens)
            {
                try
                {
                    token.Value.Socket.Close();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Runs both when the pool signals an asynchronous completion and directly when
        /// ReceiveFromAsync completes at once.
        /// </summary>
        private void ReceiveCompleted(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                Token token = e.UserToken as Token;
                if (token == null)
                    return;

                IPEndPoint remoteIPEndPoint = e.RemoteEndPoint as IPEndPoint;

                // A token whose Socket is null ends this socket's loop without re-arming.
                if (token.Socket == null)
                {
                    return;
                }
                IPEndPoint localIPEndPoint = token.Socket.LocalEndPoint as IPEndPoint;
                UDPProxyTransport transport = null;
                // The key is the remote hash times 31 plus the local hash (not their sum, which two
                // transports addressing each other would share). Adding, removing and rekeying all
                // use this key, so they must stay in step.
                if (!_proxyTransports.TryGetValue(remoteIPEndPoint.GetHashCode() * 31 + localIPEndPoint.GetHashCode(), out transport))
                {
                    LogManager.LogWithCode(_logger, 10110, LocalAddress, remoteIPEndPoint.Address, remoteIPEndPoint.Port);
                    UDPProxyTransport t = new UDPProxyTransport(localIPEndPoint, remoteIPEndPoint, token.Socket);
                    t.ConnectionChanged += ProxyTransport_ConnectionChanged;
                    // On a failed connect the new transport is unhooked and closed; transport
                    // stays null, so this datagram is dropped while the loop goes on.
                    if (t.Connect(remoteIPEndPoint.Address.ToString(), remoteIPEndPoint.Port))
                    {
                        // The new transport shares the PacketHandler of whichever entry First()
                        // enumerates; with no transports yet, none is attached.
                        if (_proxyTransports.Count > 0)
                        {
                            if (_proxyTransports.First().Value.PacketHandler != null)
                                t.PacketReceived += _proxyTransports.First().Value.PacketHandler;
                        }
                        // Counting before adding keeps RemoveToken from releasing the socket while
                        // this transport is registered.
                        token.IncrementTransportsNumber();
                        _proxyTransports.TryAdd(remoteIPEndPoint.GetHashCode() * 31 + t.LocalEndPoint.GetHashCode(), t);

                        // The callback is read once into a local so a concurrent clear cannot null
                        // it between the check and the call.
                        var callback = token.Callback;
                        if (callback != null) callback(this, new GenericEventArgs<ITransport>(t));

                        transport = t;
                    }
                    else
                    {
                        t.ConnectionChanged -= ProxyTransport_ConnectionChanged;
                        t.Close();
                    }
                }

                byte[] data = null;
                EndPoint endpoint = null;
                // The bytes are copied out because e.Buffer is reused by the next receive. After
                // an error or an empty receive, null data and a null endpoint are still handed to
                // the transport.
                if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
                {
                    endpoint = e.RemoteEndPoint;
                    data = new byte[e.BytesTransferred];
                    Array.Copy(e.Buffer, e.Offset, data, 0, e.BytesTransferred);
                }

                // With no transports left the event args are not re-armed and this socket stops
                // receiving.
                if (token.TransportsNumber > 0)
                {
                    // The copy above must come first: a receive that completes at once has already
                    // overwritten the buffer. That case delivers the earlier datagram, then
                    // processes the new one by recursion.
                    if (!token.Socket.ReceiveFromAsync(e))
                    {
                        if (transport != null)
                            transport.OnDataReceived(endpoint, data);

                        ReceiveCompleted(token.Socket, e);

                        return;
                    }
                    else
                    {
                        if (transport != null)
                            transport.OnDataReceived(endpoint, data);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogWithCode(_logger, 10111, ex.Message);
            }
        }

        /// <summary>
        /// Rekeys a transport when its remote endpoint changes. Setting Result to false rejects a
        /// change whose new key already belongs to another transport.
        /// </summary>
        private void ProxyTransport_ConnectionChanged(object sender, GenericEventArgs<ConnectionInformation> e)
        {
            UDPProxyTransport transport = (UDPProxyTransport)sender;
            if (e.Item.NewEndPoint.Equals(e.Item.OldEndPoint))
                return;

            if (_proxyTransports.ContainsKey(e.Item.NewEndPoint.GetHashCode() * 31 + transport.LocalEndPoint.GetHashCode()))
            {
                e.Item.Result = false;
                return;
            }

            if (e.Item.OldEndPoint != null)
            {
                _proxyTransports.TryRemove(e.Item.OldEndPoint.GetHashCode() * 31 + transport.LocalEndPoint.GetHashCode());
                _proxyTransports.TryAdd(e.Item.NewEndPoint.GetHashCode() * 31 + transport.LocalEndPoint.GetHashCode(), transport);
            }
            else
                _proxyTransports.TryAdd(e.Item.NewEndPoint.GetHashCode() * 31 + transport.LocalEndPoint.GetHashCode(), transport);
        }

        /// <summary>
        /// With port sharing off, a port already holding a live socket fails with a null socket.
        /// Both delegates create the socket and its token, the update one only when the stored
        /// value is null, and socketAdded records whether a socket was bound.
        /// </summary>
        protected bool CreateSocket(int localPort, bool portSharingEnabled, out Socket socket)
        {
            bool socketAdded = false;

            Socket st;
            if (!portSharingEnabled &&
                _socketPool.TryGetValue(localPort, out st) &&
                st != null)
            {
                socket = null;
                return false;
            }

            socket = _socketPool.AddOrUpdate(localPort, (port) =>
            {
                Socket s = SocketFactory.CreateSocket(TransportType.Udp, LocalAddress, localPort, MAX_BUFFER_SIZE, _logger);
                if (s != null)
                    socketAdded = true;
                CreateToken(s);
                return s;
            }, (port, socket1) =>
            {
                if (socket1 == null)
                {
                    Socket s = SocketFactory.CreateSocket(TransportType.Udp, LocalAddress, localPort, MAX_BUFFER_SIZE, _logger);
                    if (s != null)
                        socketAdded = true;
                    CreateToken(s);
                    socket1 = s;
                }
                return socket1;
            });
            return socketAdded;
        }

        /// <summary>
        /// The pool entry is found again by the port of the socket's own local endpoint.
        /// </summary>
        public bool RemoveSocket(Socket socket)
        {
            if (RemoveToken(socket))
            {
                _socketPool.TryRemove(((IPEndPoint)socket.LocalEndPoint).Port);
                try
                {
                    socket.Close();
                }
                catch (Exception) { }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The count is raised at creation so the socket stays open while this transport lives; the
        /// remote endpoint starts as null.
        /// </summary>
        private UDPProxyTransport CreateTransport(Socket socket, IPEndPoint remoteEndpoint = null)
        {
            if (socket == null)
                return null;

            Token token;
            if (_tokens.TryGetValue(socket, out token))
            {
                token.IncrementTransportsNumber();
                IPEndPoint localEndpoint = (IPEndPoint)socket.LocalEndPoint;
                var transport = new UDPProxyTransport(IPEndPointResolver.CreateIPEndPoint(localEndpoint.Address.ToString(), localEndpoint.Port), null, socket);
                transport.ConnectionChanged += ProxyTransport_ConnectionChanged;
                return transport;
            }

            return null;
        }

        /// <summary>
        /// After the count drops, RemoveSocket closes the socket only if this was its last
        /// transport and no listen callback is set.
        /// </summary>
        private void RemoveTransport(UDPProxyTransport transport)
        {
            Token token;
            if (_tokens.TryGetValue(transport.Socket, out token))
            {
                token.DecrementTransportsNumber();
                if (transport.RemoteEndPoint != null)
                {
                    _proxyTransports.TryRemove(transport.RemoteEndPoint.GetHashCode() * 31 + transport.LocalEndPoint.GetHashCode());
                }

                transport.ConnectionChanged -= ProxyTransport_ConnectionChanged;
                transport.Close();
                RemoveSocket(token.Socket);
            }
        }

        /// <summary>
        /// Returns true whenever the socket has a token, whether the first receive completed at
        /// once or is pending.
        /// </summary>
        private bool ListenSocket(Socket socket, int port)
        {
            Token token;
            if (_tokens.TryGetValue(socket, out token))
            {
                if (!socket.ReceiveFromAsync(token.SocketAsyncEventArgs))
                {
                    ReceiveCompleted(socket, token.SocketAsyncEventArgs);
                }
                LogManager.LogWithCode(_logger, 10101, port);

                return true;
            }
            LogManager.LogWithCode(_logger, 10102, port, "Token");
            return false;
        }

        /// <summary>
        /// GetOrAdd gives each socket one token. The event args point back to the token so
        /// ReceiveCompleted can find its socket, count and callback.
        /// </summary>
        private void CreateToken(Socket socket)
        {
            if (socket != null)
            {
                _tokens.GetOrAdd(socket, (s) =>
                {
                    SocketAsyncEventArgs eventArgs = _pool.CreateReceiveSocketEventArgs(_localIPEndPoint);
                    var token = new Token(socket, eventArgs);
                    eventArgs.UserToken = token;
                    return token;
                });
            }
        }

        /// <summary>
        /// Under the token lock, a token is removed only with no transports and no callback; its
        /// event args go back to the pool and it is invalidated.
        /// </summary>
        private bool RemoveToken(Socket socket)
        {
            Token token;
            if (_tokens.TryGetValue(socket, out token))
            {
                lock (token)
                {
                    if (token.TransportsNumber == 0 &&
                        token.Callback == null)
                    {
                        _tokens.TryRemove(token.Socket);
                        _pool.RemoveReceiveSocketEventArgs(token.SocketAsyncEventArgs);
                        token.Invalidate();
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
