/*
 * Runs the server side of a TLS connection over a TcpClient that has already been accepted.
 * Validate or Connect wraps the socket in an SslStream, performs the server handshake with
 * Certificate, and starts a chain of asynchronous reads. Each completed read becomes a
 * PacketReceived event carrying the remote endpoint and an exact-length copy of the bytes. Packets
 * that arrive before anyone subscribes are cached, and they are replayed when the first handler
 * attaches. Send writes synchronously. Close is guarded by an interlocked flag and raises Closed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Network {
    internal class TLSTransportSSLStreamServer : ITransport
    {
        private TcpClient tcpclient;
        private SslStream sslStream;
        /// <summary>
        /// Holds 0 while open and 1 after the first Close; only Interlocked.Exchange in Close
        /// changes it.
        /// </summary>
        private int closed;
        private ILog logger;
        /// <summary>
        /// This endpoint is attached to every received packet. It is set here only if the socket is
        /// already connected, otherwise by Connect.
        /// </summary>
        private IPEndPoint usedRemotIPendpoint;
        /// <summary>
        /// Holds packets received while no handler is subscribed. OnPacketReceived adds to it under
        /// a lock.
        /// </summary>
        private List<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> packetCache =new List<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>>();
        /// <summary>
        /// Records the local endpoint and, when the socket is connected, the remote one. No TLS
        /// work happens here, so Validate or Connect must run before data flows.
        /// </summary>
        public TLSTransportSSLStreamServer(TcpClient tcpClient) {
            AddressFamily = tcpClient.Client.AddressFamily;


            LocalAddress = ((IPEndPoint)tcpClient.Client.LocalEndPoint).Address.ToString();
            LocalPort = ((IPEndPoint)tcpClient.Client.LocalEndPoint).Port;
            tcpclient = tcpClient;
            logger = LogManager.GetLogger(String.Format("Network.TLS.Transport.{0}:{1}",LocalAddress.Replace('.','_'),LocalPort));
            logger.LogWithCode(10000, "TLS");

            if(tcpclient.Connected)
            {
                RemoteAddress = ((IPEndPoint)tcpClient.Client.RemoteEndPoint).Address.ToString();
                RemotePort = ((IPEndPoint)tcpClient.Client.RemoteEndPoint).Port;
                usedRemotIPendpoint = (IPEndPoint)tcpClient.Client.RemoteEndPoint;
                logger.LogWithCode(10001, RemoteAddress, RemotePort );
            }
        }

        public System.Net.Sockets.AddressFamily AddressFamily { get; private set; }

        public string RemoteAddress { get; private set; }

        public string LocalAddress { get; private set; }

        public int LocalPort { get; private set; }

        public int RemotePort { get; private set; }

        public bool IsConnected { get; private set; }

        public TransportShareMode ShareMode => TransportShareMode.Exclusive;

        /// <summary>
        /// The connection is exclusive, so remoteEP is not used. Any write failure, including
        /// calling this before sslStream exists, ends in Close.
        /// </summary>
        public void Send(IPacket packet, IPEndPoint? remoteEP = null)
        {
            try
            {
              
                sslStream.Write(packet.Bytes);
            }
            catch (Exception e)
            {
                Close(); 
            }
          }

        /// <summary>
        /// Completion callback for every read. AsyncState carries the buffer that BeginRead filled.
        /// </summary>
        private void BeginReadEnd(IAsyncResult ar)
        {
            try
            {
                 byte[] recBuffer = ar.AsyncState as byte[];

                var count = sslStream.EndRead(ar);
                // A count of zero means the peer ended the stream, so the transport closes. For
                // example, a 300-byte read into an 8192-byte buffer delivers a 300-byte array.
                if (count > 0)
                {
                    var buffer = new byte[count];
                    Array.Copy(recBuffer, 0, buffer, 0, count);
                    OnPacketReceived(new GenericEventArgs<OzTuple<IPEndPoint, byte[]>>(new OzTuple<IPEndPoint, byte[]>(usedRemotIPendpoint, buffer)));
                    var data = new byte[tcpclient.ReceiveBufferSize];
                    // Each new read gets a new array, which keeps the read loop going until a zero
                    // count or an exception.
                    sslStream.BeginRead(data, 0, data.Length, BeginReadEnd, data);
                }
                else
                {
                     Close();
                }

            }
            catch (Exception e)
            {
                Close();
            }
        }

        /// <summary>
        /// When a handler exists, delivery happens synchronously on the read-completion thread.
        /// Otherwise the event is stored for replay.
        /// </summary>
        private void OnPacketReceived(GenericEventArgs<OzTuple<IPEndPoint,byte[]>> genericEventArgs)
        {
            
            if(packetReceived != null)
            {
                packetReceived(this, genericEventArgs);
            }
            else
            {
                lock(packetCache)
                {
                    packetCache.Add(genericEventArgs);
                 }
            }
        }

        /// <summary>
        /// Prefers an IPv6 result when the socket's family is IPv6. It returns false without
        /// connecting if resolution yields null.
        /// </summary>
        public bool Connect(string remoteEndPoint, int remotePort)
        {
            var preferIPv6 = this.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6;
            var ipAddress = IPEndPointResolver.CreateIPEndPoint(remoteEndPoint, remotePort, preferIPv6);
            if (ipAddress == null)
            {
                logger.LogWithCode(10003,remoteEndPoint,remotePort);
                return false;
            }
            try
            {
                tcpclient.Connect(ipAddress);
                usedRemotIPendpoint = (IPEndPoint)tcpclient.Client.RemoteEndPoint;
                // RemoteAddress keeps the string as the caller passed it, while
                // usedRemotIPendpoint holds the resolved endpoint.
                RemoteAddress = remoteEndPoint;
                RemotePort= remotePort;
                sslStream = new SslStream(tcpclient.GetStream(), false);
                // Server handshake using Certificate. No client certificate is required, TLS 1.0
                // to 1.3 are allowed, and revocation is checked.
                sslStream.AuthenticateAsServer(Certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12 | SslProtocols.Tls13, true);

                var data = new byte[tcpclient.ReceiveBufferSize];
                sslStream.BeginRead(data, 0, data.Length, BeginReadEnd, data);
                IsConnected = true;
                logger.LogWithCode(10001,remoteEndPoint,remotePort);
                return true;
            }
            catch (AuthenticationException e)
            {
                IsConnected = false;
                logger.LogWithCode(10300, remoteEndPoint, remotePort );
                if (sslStream != null)
                {
                    sslStream.Close();
                }
                return false;
            }
            catch (Exception e)
            {
                IsConnected = false;
                logger.LogWithCode(10002, remoteEndPoint, remotePort, e.Message);
                Close();
                return false;
            }

        }

        private event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> packetReceived;
        /// <summary>
        /// When the first handler is added, the cached packets are replayed through
        /// OnPacketReceived, which now finds a handler and delivers them instead of caching them
        /// again.
        /// </summary>
        public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketReceived
        {
            add
            {
                var first = (packetReceived == null);
                packetReceived += value;
                if(first)
                {
                    foreach(var packetEvent in packetCache)
                    {
                        OnPacketReceived(packetEvent);
                    }            
                } 
            }
            remove
            {
                  packetReceived -= value;
            }

        }
        public event EventHandler<EventArgs>? Closed;

        public TransportType Protocol => TransportType.Tls;

        /// <summary>
        /// Starts TLS on an accepted connection. If the socket is not connected, it returns true
        /// without a handshake or read loop.
        /// </summary>
        internal bool Validate()
        {
            try
            {
                if(tcpclient.Connected)
                {
                    // ClientValidationCallback decides on the client certificate during this
                    // handshake.
                    sslStream = new SslStream(tcpclient.GetStream(), false, new RemoteCertificateValidationCallback(ClientValidationCallback));
                    sslStream.AuthenticateAsServer(Certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12 | SslProtocols.Tls13, true);
                    var data = new byte[tcpclient.ReceiveBufferSize];
                    sslStream.BeginRead(data, 0, data.Length, BeginReadEnd, data);
                    IsConnected = true;
                }
   
                return true;
            }
            catch (AuthenticationException e)
            {
                // There is no target string here, so an empty address and port 0 are logged.
                logger.LogWithCode(10300, "", 0 );
                if (sslStream != null)
                {
                    sslStream.Close();
                }
                return false;
            }
            catch (Exception e)
            {
                logger.LogWithCode(10002, "", 0, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Must be set before Validate or Connect, because both pass it to AuthenticateAsServer.
        /// </summary>
        public X509Certificate Certificate { get; set; }
        public EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>>? PacketHandler { get; set; }

        /// <summary>
        /// Returns true for every certificate, chain and policy-error value.
        /// </summary>
        private bool ClientValidationCallback(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslPolicyErrors)
        {
                return true;
        }
    
       public void Close() {
            try {
                // Only the first call closes the stream and socket. Later calls return early, but
                // the finally block still runs, so every call sets IsConnected to false and raises
                // Closed.
                if(System.Threading.Interlocked.Exchange(ref closed, 1) != 0)
                {
                    return;
                }
                if (sslStream!=null)
                {
                    sslStream.Close();
                }
                tcpclient.Close();
                logger.LogWithCode(10006);
            }
            catch (Exception e)
            {
                logger.LogWithCode(10007, e.Message);
            }    
            finally
            {
                IsConnected = false;
                OnClosed();
            }
        }

         private void OnClosed(){
            // The null-conditional call skips raising when no handler is attached.
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
