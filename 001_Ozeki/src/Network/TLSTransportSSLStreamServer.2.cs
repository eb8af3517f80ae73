/*
 * Server-side TLS transport that wraps a TcpClient in an SslStream and uses the Certificate
 * property as the server certificate for the handshake. Validate runs the handshake on an existing
 * connection and starts the read loop. BeginReadEnd delivers each chunk through OnPacketReceived,
 * which holds chunks in packetCache while PacketReceived has no subscriber and replays them when
 * the first handler is added. Close does its teardown once, guarded by an Interlocked flag.
 */
using Ozeki.Common;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

#pragma warning disable 1591
#pragma warning disable 67
#pragma warning disable 1573

namespace Ozeki.Network
{
    internal class TLSTransportSSLStreamServer : ITransport
    {
        private TcpClient tcpclient;
        private SslStream sslStream;
        /// <summary>
        /// Set to 1 by the first Close; Interlocked.Exchange on it decides which call performs the
        /// teardown.
        /// </summary>
        private int closed;
        private ILog logger;
        private IPEndPoint usedRemotIPendpoint = null;
        /// <summary>
        /// Packets received while PacketReceived has no subscriber; additions are made under a lock
        /// on the list itself.
        /// </summary>
        private List<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> packetCache = new List<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>>();


        public TLSTransportSSLStreamServer(TcpClient tcpClient)
        {
            LocalAddress = ((IPEndPoint)tcpClient.Client.LocalEndPoint).Address.ToString();
            LocalPort = ((IPEndPoint)tcpClient.Client.LocalEndPoint).Port;

            this.tcpclient = tcpClient;

            this.logger = LogManager.GetLogger(string.Format("Network.TLS.Transport.{0}:{1}", LocalAddress.Replace('.', '_'), LocalPort));
            LogManager.LogWithCode(this.logger, 10000, "TLS");

            if (this.tcpclient.Connected)
            {
                RemoteAddress = ((IPEndPoint)tcpClient.Client.RemoteEndPoint).Address.ToString();
                RemotePort = ((IPEndPoint)tcpClient.Client.RemoteEndPoint).Port;
                this.usedRemotIPendpoint = (IPEndPoint)tcpClient.Client.RemoteEndPoint;
                LogManager.LogWithCode(this.logger, 10001, RemoteAddress, RemotePort);
            }
        }

        #region ITransport Members

        public string RemoteAddress { get; private set; }

        public string LocalAddress { get; private set; }

        public int LocalPort { get; private set; }

        public int RemotePort { get; private set; }

        public bool IsConnected { get; private set; }

        public TransportShareMode ShareMode
        {
            get
            {
                return TransportShareMode.Exclusive;
            }
        }

        /// <summary>
        /// Sending a packet from the transport
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="remoteEP"></param>
        public void Send(IPacket packet, IPEndPoint remoteEP = null)
        {
            try
            {
                // There is no connection check here; if no SslStream exists yet or the write
                // fails, the exception is caught and the transport is closed.
                sslStream.Write(packet.Bytes);
            }
            catch (System.Exception)
            {
                this.Close();
            }            
        }

        private void BeginReadEnd(IAsyncResult ar)
        {

            try
            {
                byte[] data = ar.AsyncState as byte[];
                int result = sslStream.EndRead(ar);
                // The next read is queued only after a positive-length read; zero bytes means the
                // peer closed, so Close is called instead and the loop ends.
                if (result > 0)
                {
                    // A 300-byte read into a larger buffer is copied into a 300-byte array, so
                    // handlers see only the bytes actually received.
                    byte[] received = new byte[result];
                    System.Array.Copy(data, 0, received, 0, result);
                    OnPacketReceived(new GenericEventArgs<OzTuple<IPEndPoint, byte[]>>(new OzTuple<IPEndPoint, byte[]>(this.usedRemotIPendpoint, received)));

                    byte[] buffer = new byte[this.tcpclient.ReceiveBufferSize];
                    sslStream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(BeginReadEnd), buffer);
                }
                else
                {
                    Close();
                }

            }
            catch (System.Exception)
            {
                this.Close();
            }
        }

        private void OnPacketReceived(GenericEventArgs<OzTuple<IPEndPoint, byte[]>> genericEventArgs)
        {
            // Reads the private backing event, not PacketReceived; the local copy keeps the null
            // check and the call on the same delegate.
            var copy = this.packetReceived;
            if (copy != null)
            {
                copy(this, genericEventArgs);
            }
            else
            {
                // With no subscriber the chunk is cached instead of dropped, for replay when the
                // first handler is added.
                lock (this.packetCache)
                {
                    this.packetCache.Add(genericEventArgs);
                }
            }
        }

        #endregion

        /// <summary>
        /// Connect a transport bind to the given remote endpoint (TCP)
        /// </summary>
        /// <param name="remoteEndPoint">Remote host's IP endpoint</param>
        /// <returns>The transport is connected or not</returns>
        public bool Connect(string remoteEndPoint, int remotePort)
        {
            IPEndPoint endPoint = IPEndPointResolver.CreateIPEndPoint(remoteEndPoint, remotePort);

            if (endPoint == null)
            {
                LogManager.LogWithCode(logger, 10003, remoteEndPoint, remotePort);
                return false;
            }

            try
            {
                tcpclient.Connect(endPoint);
                usedRemotIPendpoint = (IPEndPoint)tcpclient.Client.RemoteEndPoint;

                // RemoteAddress and RemotePort are set only after the TCP connect succeeds,
                // whereas the client transport sets them before resolving.
                this.RemoteAddress = remoteEndPoint;
                this.RemotePort = remotePort;
                sslStream = new SslStream(tcpclient.GetStream(), false);
                // The handshake runs in the server role even on this outgoing connection: no
                // client certificate is requested, TLS 1.0, 1.1 and 1.2 are allowed, and
                // certificate revocation is checked.
                sslStream.AuthenticateAsServer(Certificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, true);

                byte[] buffer = new byte[this.tcpclient.ReceiveBufferSize];
                sslStream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(BeginReadEnd), buffer);

                IsConnected = true;
                LogManager.LogWithCode(logger, 10001, remoteEndPoint, remotePort);
                return true;
            }
            catch (AuthenticationException)
            {
                // An authentication failure closes only the SslStream and does not raise Closed;
                // other failures go through Close.
                IsConnected = false;
                LogManager.LogWithCode(logger, 10300, remoteEndPoint, remotePort);
                if (sslStream != null)
                {
                    sslStream.Close();
                }
                return false;
            }
            catch (System.Exception e)
            {
                IsConnected = false;
                LogManager.LogWithCode(logger, 10002, remoteEndPoint, remotePort, e.Message);
                Close();
                return false;
            }
        }

        private event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> packetReceived;

        public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketReceived
        {
            add
            {
                // The flag is taken before the handler is added, so only the change from no
                // subscribers to one triggers replay of the cached packets.
                bool sendPacketFlag = this.packetReceived == null;
                this.packetReceived += value;

                if (sendPacketFlag)
                {
                    // Each cached packet goes through OnPacketReceived, which now finds the new
                    // subscriber and delivers it; the cache is not emptied here, so it keeps every
                    // packet it has held.
                    foreach (GenericEventArgs<OzTuple<IPEndPoint, byte[]>> ev in packetCache)
                    {
                        OnPacketReceived(ev);
                    }
                }
            }
            remove
            {
                this.packetReceived -= value;
            }
        }

        public event EventHandler<EventArgs> Closed;

        public TransportType Protocol
        {
            get
            {
                return TransportType.Tls;
            }
        }

        internal bool Validate()
        {
            try
            {
                // When the client is not connected, no stream is created and no read is started,
                // yet the method still returns true.
                if (tcpclient.Connected)
                {
                    sslStream = new SslStream(tcpclient.GetStream(), false);
                    sslStream.AuthenticateAsServer(Certificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, true);

                    byte[] buffer = new byte[this.tcpclient.ReceiveBufferSize];
                    sslStream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(BeginReadEnd), buffer);
                }
                return true;
            }
            catch (AuthenticationException)
            {
                LogManager.LogWithCode(logger, 10300, "", 0);
                if (sslStream != null)
                {
                    sslStream.Close();
                }
                return false;
            }
            catch (System.Exception e)
            {
                // Other failures are logged and reported as false without closing the TCP client.
                LogManager.LogWithCode(logger, 10002, "", 0, e.Message);
                return false;
            }
        }

        public X509Certificate Certificate
        {
            get;
            set;
        }


        public EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketHandler
        {
            get;
            set;
        }


        public void Close()
        {
            try
            {
                // The early return sits inside try, so the finally block still runs on every call:
                // IsConnected is cleared and Closed is raised each time, while the stream and
                // client are closed only once.
                if (Interlocked.Exchange(ref this.closed, 1) != 0)
                {
                    return;
                }

                if (sslStream != null)
                {
                    sslStream.Close();
                }
                tcpclient.Close();
                LogManager.LogWithCode(this.logger, 10006);
            }
            catch (System.Exception e)
            {
                LogManager.LogWithCode(logger, 10007, e.Message);
            }
            finally
            {
                IsConnected = false;
                this.OnClosed();
            }
        }

        private void OnClosed()
        {
            // Copying the handler to a local avoids a race between the null check and the
            // invocation.
            var closed = Closed;
            if (closed != null)
            {
                closed(this, EventArgs.Empty);
            }
        }


    }
}
