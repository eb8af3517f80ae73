/*
 * Wraps one bound UDP socket as a transport that sends datagrams to a default or per-call endpoint
 * and raises PacketReceived for each datagram it receives. Connect resolves the remote endpoint
 * and starts a receive loop on pooled SocketAsyncEventArgs. Completions from the pool arrive at
 * OperationCompleted, which hands them to ReceiveCompleted or SendCompleted, while synchronous
 * completions are handled inline by the caller. Close runs once, guarded by an interlocked flag,
 * and raises Closed. A Send without an explicit endpoint needs a prior successful Connect.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Ozeki.Common;

namespace Ozeki.Network
{
    internal class UDPRealTransport : ITransport
    {
        ILog logger;
        IPEndPoint remoteEndPoint;
        /// <summary>
        /// Stays 0 while open and is set to 1 exactly once by Interlocked.Exchange in Close; Send
        /// and ReceiveCompleted read it to stop work.
        /// </summary>
        int closed = 0;
        Socket socket;
        bool closedFlag;
        /// <summary>
        /// Sentinel object assigned as UserToken to receive args that a later Connect replaces.
        /// </summary>
        object unusableEventArg;
        SocketAsyncEventArgs receiveSocketAsyncEventArgs;
        SocketEventArgsPool socketEventArgsPool;
        UDPRealTransportFactory transportFactory;

        public UDPRealTransport(Socket socket, UDPRealTransportFactory transportFactory)
        {
            this.socket = socket;
            this.transportFactory = transportFactory;
            // OperationCompleted is handed to the pool as the completion callback for the args it
            // creates.
            this.socketEventArgsPool = new SocketEventArgsPool(OperationCompleted, 8192, 100, 5);
            IPEndPoint localEndPoint = (IPEndPoint)socket.LocalEndPoint;
            LocalAddress  = localEndPoint.Address.ToString();
            LocalPort = localEndPoint.Port;
            this.unusableEventArg = new object();
            logger = LogManager.GetLogger("Network.UDP.Transport." + localEndPoint.ToString().Replace('.', '_'));
            LogManager.LogWithCode(logger, 10000, "UDP");
        }

        public string RemoteAddress { get; private set; }
        public string LocalAddress { get; private set; }
        public int LocalPort { get; private set; }
        public int RemotePort { get; private set; }
        public bool IsConnected { get; private set; }

        public TransportShareMode ShareMode
        {
            get { return TransportShareMode.Exclusive; }
        }

        /// <summary>
        /// Host and port are compared as given, so repeating the current target returns true
        /// without resolving again or restarting the receive loop. A failed resolve returns false
        /// and leaves RemoteAddress and RemotePort unchanged.
        /// </summary>
        public bool Connect(string host, int port)
        {
            if (host == RemoteAddress && port == RemotePort)
                return true;
            remoteEndPoint = IPEndPointResolver.CreateIPEndPoint(host, port);
            if (remoteEndPoint == null)
            {
                LogManager.LogWithCode(logger, 10003, host, port);
                return false;
            }
            RemoteAddress = host;
            RemotePort = port;
            // The old args are only marked here; their receive loop ends at their next completion.
            if (receiveSocketAsyncEventArgs != null)
                receiveSocketAsyncEventArgs.UserToken = unusableEventArg;
            receiveSocketAsyncEventArgs = socketEventArgsPool.CreateReceiveSocketEventArgs(remoteEndPoint);
            // A false return means the receive finished synchronously and no completion callback
            // follows, so the result is processed directly.
            if (!socket.ReceiveFromAsync(receiveSocketAsyncEventArgs))
                ReceiveCompleted(receiveSocketAsyncEventArgs);
            IsConnected = true;
            LogManager.LogWithCode(logger, 10001, host, port);

            return true;
        }
        

        /// <summary>
        /// A non-null remoteEP overrides the endpoint set by Connect for this datagram only.
        /// </summary>
        public void Send(IPacket packet, IPEndPoint remoteEP = null)
        {
            try
            {
                if (closed == 1)
                {
                    LogManager.LogWithCode(logger, 10005);
                    return;
                }

                remoteEP = remoteEP ?? remoteEndPoint;
                if (remoteEP == null)
                {
                    LogManager.LogWithCode(logger, 10004);
                    return;
                }

                byte[] sendBuffer = packet.Bytes;
                System.Net.Sockets.SocketAsyncEventArgs eventArgs = socketEventArgsPool.CreateSendSocketEventArgs(sendBuffer, remoteEP);

                // The Base64 trace is built only when the logger is open and network tracing is
                // enabled, so the encoding cost is skipped otherwise.
                if (Ozeki.Common.Logger.Opened && Ozeki.Common.LoggerEx.NetworkTraceLevelEnabled())
                    LogManager.LogWithCode(logger, 10008, Convert.ToBase64String(sendBuffer));

                // A synchronous send raises no completion callback, so SendCompleted is called
                // here to return the args to the pool.
                if (!socket.SendToAsync(eventArgs))
                    SendCompleted(eventArgs);
            }
            catch (ObjectDisposedException)
            {
                
            }
            catch (Exception e)
            {
                // Any other failure is logged, closes the whole transport and is rethrown to the
                // caller.
                LogManager.LogWithCode(logger, 10112, e.Message);
                Close();
                throw;
            }
        }

        public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketReceived;

        public event EventHandler<EventArgs> Closed;

        public TransportType Protocol
        {
            get { return TransportType.Udp; }
        }

        public EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketHandler { get; set; }
        public void Close()
        {
            // Exchange returns the previous value, so only the first caller sees 0; repeated or
            // concurrent calls do nothing.
            if (System.Threading.Interlocked.Exchange(ref closed, 1) == 0)
            {
                try
                {
                    socketEventArgsPool.Dispose();
                    transportFactory.RemoveSocket(socket);
                    LogManager.LogWithCode(logger, 10006);
                }
                catch
                {
                    LogManager.LogWithCode(logger, 10007, "");
                }
                finally
                {
                    // The finally block still raises Closed when pool disposal or socket removal
                    // throws.
                    IsConnected = false;
                    closedFlag = true; OnClosed();
                }
            }
        }

        void OnClosed()
        {
            // Copying to a local keeps an unsubscribe between the null check and the call from
            // causing a null invocation.
            var e = Closed;

            if (e != null)
                e(this, EventArgs.Empty);
        }

        void OperationCompleted(object sender, SocketAsyncEventArgs e)
        {
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.ReceiveFrom:
                    ReceiveCompleted(e);
                    break;
                case SocketAsyncOperation.SendTo:
                    SendCompleted(e);
                    break;
                default:
                    logger.Log(LogLevel.Warning, 10011, "Not expected operation.");
                    break;
            }
        }

        void SendCompleted(SocketAsyncEventArgs e)
        {
            if (e.LastOperation != SocketAsyncOperation.SendTo)
                return;
            if (e.SocketError != SocketError.Success)
                LogManager.LogWithCode(logger, 10009, e.BytesTransferred, e.SocketError);
            // The args go back to the pool whether the send succeeded or failed.
            socketEventArgsPool.RemoveSendSocketEventArgs(e, false);
        }

        void ReceiveCompleted(SocketAsyncEventArgs e)
        {
            try
            {
                if (e.LastOperation != SocketAsyncOperation.ReceiveFrom)
                    return;

                // Once closed, the datagram is dropped and the loop is not re-armed.
                if (closed == 1)
                    return;
                byte[] buffer = null; IPEndPoint endPoint = null;
                int bytesReceived = e.BytesTransferred;

                // A zero-byte or failed receive delivers nothing, but the loop still continues
                // below. For example, 0 bytes with Success raises no event and re-arms.
                if (bytesReceived > 0 && e.SocketError == SocketError.Success)
                {
                    // The data is copied because e.Buffer is overwritten by the next receive on
                    // the same args.
                    buffer = new byte[bytesReceived];
                    Array.Copy(e.Buffer, e.Offset, buffer, 0, bytesReceived);
                    endPoint = (IPEndPoint)e.RemoteEndPoint;
                }

                if (buffer != null && endPoint != null)
                {
                    OnPacketReceived(endPoint, buffer);
                }

                // A non-null token marks args superseded by a later Connect; the datagram they
                // picked up is delivered above, then they are released and the loop on them ends.
                if(e.UserToken != null)
                {
                    socketEventArgsPool.RemoveReceiveSocketEventArgs(e);
                    return;
                }

                // closedFlag is set in Close's finally block, after the pool is disposed.
                if (closedFlag)
                    return;

                // Re-arming on the same args; a synchronous completion is handed to the thread pool,
                // so a long burst of immediately available datagrams does not deepen the stack.
                if (!socket.ReceiveFromAsync(e))
                    System.Threading.ThreadPool.QueueUserWorkItem(_ => ReceiveCompleted(e));
            }
            catch (ObjectDisposedException)
            {

            }
            catch (Exception ex)
            {
                // This runs on a completion or thread-pool thread with no caller to catch errors,
                // so failures close the transport instead of propagating.
                LogManager.LogWithCode(logger, 10012, ex.Message + "\n" + ex.StackTrace);
                Close();
            }
        }

        /// <summary>
        /// Handlers run synchronously before ReceiveCompleted re-arms, so a slow handler delays the
        /// next receive on these args.
        /// </summary>
        void OnPacketReceived(IPEndPoint remoteEndpoint, byte[] buffer)
        {
            var handler = PacketReceived;
            if (handler != null)
            {
                GenericEventArgs<OzTuple<IPEndPoint, byte[]>> args = new GenericEventArgs<OzTuple<IPEndPoint, byte[]>>(
                    new OzTuple<IPEndPoint, byte[]>(
                        remoteEndpoint,
                        buffer
                        )
                    );

                handler(this, args);
            }
        }
    }
}
