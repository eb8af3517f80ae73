/*
 * Client-side TLS transport that runs an SslStream over a supplied TcpClient. Connect resolves the
 * remote address, opens the TCP connection, authenticates as a client through
 * ValidateServerCertificate and then starts a read loop. BeginReadEnd copies each chunk it reads
 * into its own array, raises PacketReceived with the remote endpoint captured at connect time, and
 * queues the next read. Send writes synchronously on the same stream. A failure while sending,
 * reading or connecting ends in Close, which raises Closed.
 */
using Ozeki.Common;
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

#pragma warning disable 1591
#pragma warning disable 1573

namespace Ozeki.Network
{
    internal class TLSTransportSSLStream : ITransport
    {
        private TcpClient tcpclient;
        private SslStream sslStream;
        private ILog logger;
        /// <summary>
        /// Remote endpoint reported with every received chunk; set in the constructor when the
        /// client is already connected, and again after Connect succeeds.
        /// </summary>
        private IPEndPoint usedRemotIPendpoint = null;


        public TLSTransportSSLStream(TcpClient tcpClient)
        {
            // Name checking is on by default; clearing it lets a certificate whose name does not
            // match the host still pass ValidateServerCertificate.
            EnableServerNameValidation = true;

            LocalAddress = ((IPEndPoint)tcpClient.Client.LocalEndPoint).Address.ToString();
            LocalPort = ((IPEndPoint)tcpClient.Client.LocalEndPoint).Port;

            this.tcpclient = tcpClient;
            
            // Dots in the local address become underscores, so the address forms a single segment
            // of the dotted logger name.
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

        public bool EnableServerNameValidation { get; set; }

        /// <summary>
        /// Sending a packet from the transport
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="remoteEP"></param>
        public void Send(IPacket packet, IPEndPoint remoteEP = null)
        {
            try
            {
                // The write is skipped silently when the client is not connected; otherwise it is
                // synchronous and any exception closes the transport.
                if (tcpclient.Connected)
                {
                    sslStream.Write(packet.Bytes, 0, packet.Bytes.Length);
                }
            }
            catch (System.Exception)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Completion callback for an asynchronous write on the SslStream; it expects that stream
        /// as AsyncState and closes the transport if EndWrite throws.
        /// </summary>
        void WriteComplete(IAsyncResult ar)
        {
            SslStream tempTcplient = (SslStream)ar.AsyncState;
            try
            {
                
                tempTcplient.EndWrite(ar);
                if (Logger.Opened)
                {
                    LogManager.LogWithCode(this.logger, 10008, "[SSL]");
                }
            }
            catch (Exception)
            {
                this.Close();
            }
        }

        private void BeginReadEnd(IAsyncResult ar)
        {

            try
            {

                // The buffer passed as state to BeginRead is the one EndRead filled, so it is read
                // back here to copy out the received bytes.
                byte[] data = ar.AsyncState as byte[];

                // Returning here ends the read loop without closing the transport, because no
                // further BeginRead is queued.
                if (!ar.IsCompleted || !this.sslStream.CanRead)
                {
                    return;
                }

                int result = sslStream.EndRead(ar);
                if (result > 0)
                {
                    // The chunk is copied into an array of exactly the received length: a 300-byte
                    // read into a larger buffer yields a 300-byte array.
                    byte[] received = new byte[result];
                    System.Array.Copy(data, 0, received, 0, result);
                    this.PacketReceived(this, new GenericEventArgs<OzTuple<IPEndPoint, byte[]>>(new OzTuple<IPEndPoint, byte[]>(this.usedRemotIPendpoint, received)));
                }
                else
                {
                    // A zero-byte read means the peer closed the stream, so the transport is
                    // closed and no further read is queued.
                    Close();
                    return;
                }

                byte[] buffer = new byte[this.tcpclient.ReceiveBufferSize];
                sslStream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(BeginReadEnd), buffer);
            }
            catch (System.Exception)
            {
                this.Close();
            }
        }

        #endregion

        /// <summary>
        /// Connect a transport bind to the given remote endpoint (TCP)
        /// </summary>
        /// <param name="remoteHost">Remote host's IP address</param>
        /// <param name="remotePort">Remote host's port</param>
        /// <returns>The transport is connected or not</returns>
        public bool Connect(string remoteHost, int remotePort)
        {
            // RemoteAddress is stored before resolving and is also the host name that
            // AuthenticateAsClient checks the certificate against.
            RemoteAddress = remoteHost;
            RemotePort = remotePort;

            IPEndPoint remoteEndPoint = IPEndPointResolver.CreateIPEndPoint(remoteHost, remotePort);

            if (remoteEndPoint == null)
            {
                LogManager.LogWithCode(logger, 10003, remoteHost, remotePort);
                return false;
            }

            try
            {

                tcpclient.Connect((IPEndPoint)remoteEndPoint);
                usedRemotIPendpoint = (IPEndPoint)tcpclient.Client.RemoteEndPoint;

                sslStream = new SslStream(tcpclient.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate));
                sslStream.AuthenticateAsClient(RemoteAddress);                


                byte[] buffer = new byte[tcpclient.ReceiveBufferSize];
                sslStream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(BeginReadEnd), buffer);

                IsConnected = true;
                LogManager.LogWithCode(logger, 10001, remoteHost, remotePort);
                return true;
            }
            catch (AuthenticationException)
            {
                // An authentication failure only closes the SslStream; unlike the general failure
                // path it does not call Close, so Closed is not raised.
                IsConnected = false;
                LogManager.LogWithCode(logger, 10300, remoteHost, remotePort);
                if (sslStream != null)
                {
                    sslStream.Close();
                }
                return false;
            }
            catch (System.Exception e)
            {
                IsConnected = false;
                LogManager.LogWithCode(logger, 10002, remoteHost, remotePort, e.Message);
                IsConnected = false;
                Close();
                return false;
            }
        }

        public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketReceived;

        public event EventHandler<EventArgs> Closed;

        public TransportType Protocol
        {
            get
            {
                return TransportType.Tls;
            }
        }

        public EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketHandler
        {
            get;
            set;
        }

        private bool ValidateServerCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            bool isNameMismatch = (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch;
            bool isNotAvailable = (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable;
            bool isChainError   = (sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors;

            // Only a name mismatch can be waived, by clearing EnableServerNameValidation; a
            // missing certificate or a chain error always rejects. For example, with only
            // RemoteCertificateNameMismatch set and validation off, all three checks pass and the
            // method returns true.
            if (isNameMismatch && EnableServerNameValidation)
            {
                LogManager.LogWithCode(logger, 10301);
                return false;
            }

            if (isNotAvailable)
            {
                LogManager.LogWithCode(logger, 10302);
                return false;
            }

            if (isChainError)
            {
                LogManager.LogWithCode(logger, 10303);
                return false;
            }

            LogManager.LogWithCode(logger, 10304);
            return true;
        }


        /// <summary>
        /// Each call closes the stream and the client, and the finally block clears IsConnected and
        /// raises Closed even when closing throws.
        /// </summary>
        public void Close()
        {
            try
            {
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
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var closed = Closed;
            if (closed != null)
            {
                closed(this, EventArgs.Empty);
            }
        }
    }
}
