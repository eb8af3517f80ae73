/*
 * Wraps a TcpClient as a client-side TLS transport. Connect resolves the host, opens the TCP
 * connection, runs the handshake against the host name with optional client certificates from
 * CertificateSelector, and starts a chain of asynchronous reads. Each completed read copies its
 * bytes into an exactly sized array, raises PacketReceived with the remote endpoint, and starts
 * the next read, until zero bytes arrive or an error occurs. Send writes synchronously on the
 * caller's thread. Read and write failures, and connect errors other than a rejected handshake, go
 * through Close, which closes the stream and client and raises Closed.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Ozeki.Common;

namespace Ozeki.Network {
    internal class TLSTransportSSLStream : ITransport
    {
        private TcpClient tcpclient;

        private SslStream sslStream;

        private ILog logger;
        /// <summary>
        /// Signature of the callback Connect uses to pick client certificates for a host;
        /// preferIPv6 is passed through as computed from the socket's address family.
        /// </summary>
        public delegate X509CertificateCollection ClientCertificateSelector(string host, bool preferIPv6);

        /// <summary>
        /// When false, a certificate whose name does not match the host is accepted, provided no
        /// other policy error is reported.
        /// </summary>
        public bool EnableServerNameValidation { get; set; } = true;
        public ClientCertificateSelector? CertificateSelector { get; set; }

        public System.Net.Sockets.AddressFamily AddressFamily { get; private set; }

        /// <summary>
        /// Expects the client's socket to have a local endpoint; the remote fields are filled here
        /// only if the client is already connected, otherwise Connect fills them.
        /// </summary>
        public TLSTransportSSLStream(TcpClient tcpClient) {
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
                logger.LogWithCode(10001, RemoteAddress, RemotePort);
            }
        }
        public string RemoteAddress { get; private set; }

        public string LocalAddress { get; private set; }

        public int LocalPort { get; private set; }

        public int RemotePort { get; private set; }

        public bool IsConnected { get; private set; }

        public TransportShareMode ShareMode => TransportShareMode.Exclusive;
        public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>>? PacketReceived;

        public void Send(IPacket packet, IPEndPoint? remoteEP = null)
        {
            try
            {
                // While the TCP connection is down the packet is dropped without an error;
                // otherwise the call blocks until the stream accepts the bytes.
                if (tcpclient.Connected) {
                    sslStream.Write(packet.Bytes, 0, packet.Bytes.Length);
                }
            }
            catch (System.Exception e)
            {
                // Any write failure closes the whole transport.
                Close(); 
            }
                          
        }

        /// <summary>
        /// Completion callback for an asynchronous write: expects the SslStream as its async state,
        /// finishes the write, logs only when Logger.Opened is set, and closes the transport on
        /// failure.
        /// </summary>
        private void WriteComplete(IAsyncResult ar)
        {
            SslStream IOstream = (SslStream)ar.AsyncState;
            try
            {                 
                IOstream.EndWrite(ar);
                if (Logger.Opened)
                {
                    logger.LogWithCode(10008,"[SSL]");
                }
            }
            catch (System.Exception e)
            {
                Close();
            }
        }

        private void BeginReadEnd(IAsyncResult ar)
        {
            try
            {
                // The buffer passed as state to BeginRead holds the decrypted bytes; only the
                // first count of them are valid.
                byte[] recBuffer = ar.AsyncState as byte[]; 
                // If the stream can no longer read, the callback returns without starting another
                // read, which ends the loop without closing.
                if (ar.IsCompleted && sslStream.CanRead)
                {
                    int count = sslStream.EndRead(ar);
                    byte[] data;
                    // A positive count is copied into an array of exactly that size, e.g. 300
                    // bytes read into an 8192-byte buffer yield a 300-byte packet.
                    if (count > 0)
                    {
                        var buffer = new byte[count];
                        Array.Copy(recBuffer, 0, buffer, 0, count);
                        // With no PacketReceived subscriber this call throws and the catch below
                        // closes the transport, so a handler must be attached before data arrives.
                        PacketReceived!.Invoke(this, new GenericEventArgs<OzTuple<IPEndPoint, byte[]>>(new OzTuple<IPEndPoint, byte[]>(usedRemotIPendpoint, buffer)));
                    }
                    else
                    {
                        // Zero bytes means the peer ended the stream, so the transport closes
                        // instead of reading again.
                        Close();
                        return;
                    }
                    // Each read gets its own buffer sized to the client's receive buffer, passed
                    // as state so the callback can find it.
                    data = new byte[tcpclient.ReceiveBufferSize];
                    sslStream.BeginRead(data, 0, data.Length, BeginReadEnd, data);
                }
            }
            catch (System.Exception e)
            {
                Close();
            }
        }

        private IPEndPoint? usedRemotIPendpoint;

        public bool Connect(string remoteHost, int remotePort)
        {
            RemoteAddress = remoteHost;
            RemotePort = remotePort;
            // The host is resolved preferring IPv6 only when the local socket is IPv6, so the
            // resolved address fits the socket's family.
            var preferIPv6 = this.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6;
            var ipAddress = IPEndPointResolver.CreateIPEndPoint(remoteHost, remotePort, preferIPv6);
            if (ipAddress == null)
            {
                logger.LogWithCode(10003, remoteHost, remotePort);
                return false;
            }
            try
            {
                tcpclient.Connect(ipAddress);
                usedRemotIPendpoint = (IPEndPoint)tcpclient.Client.RemoteEndPoint;
                // Without a selector clientCerts is null and the handshake runs without client
                // certificates.
                X509CertificateCollection clientCerts=CertificateSelector?.Invoke(remoteHost, preferIPv6) ?? default!;

                // Server certificates are judged by ValidateServerCertificate.
                sslStream = new SslStream(tcpclient.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate));

                // The handshake is synchronous and checks the certificate against the host string
                // passed in, not against the resolved IP.
                sslStream.AuthenticateAsClient(RemoteAddress, clientCerts, false);

                var data = new byte[tcpclient.ReceiveBufferSize];
                // The read loop starts only after a successful handshake, and IsConnected is set
                // after it.
                sslStream.BeginRead(data, 0, data.Length, BeginReadEnd, data);
                IsConnected = true;
                logger.LogWithCode(10001, remoteHost, remotePort);
                return true;
            }
            catch (AuthenticationException e)
            {
                // On a rejected handshake only the SslStream is closed, Closed is not raised, and
                // false is returned.
                IsConnected = false;
                logger.LogWithCode(10300, remoteHost, remotePort );
                if (sslStream != null)
                {
                    sslStream.Close();
                }
                return false;
            }
            catch (System.Exception e)
            {
                IsConnected = false;
                logger.LogWithCode(10002, remoteHost,remotePort,e.Message);
                IsConnected = false;
                // Other failures, such as TCP connect errors, go through Close, which raises
                // Closed.
                Close();
                return false;
            }

        }


        public event EventHandler<EventArgs>? Closed;

        public TransportType Protocol => TransportType.Tls;
        public EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>>? PacketHandler { get; set; }

        private bool ValidateServerCertificate(
       object sender,
       X509Certificate? certificate,
       X509Chain? chain,
       SslPolicyErrors sslPolicyErrors)
        {
            // The policy errors value is a bit set that can combine several errors, so each flag
            // is tested on its own.
            bool hasNameMismatch = (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch;
            bool hasNotAvailable = (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable;
            bool hasChainErrors = (sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors;

            // Checks run in a fixed order and the first match decides the logged code; a name
            // mismatch is tolerated only with EnableServerNameValidation off, while a missing
            // certificate or chain errors reject regardless.
            if (hasNameMismatch && EnableServerNameValidation)
            {
               logger.LogWithCode(10301);
                return false;
            }

            if (hasNotAvailable)
            {
                logger.LogWithCode(10302);
                return false;
            }

            if (hasChainErrors)
            {
                logger.LogWithCode(10303);
                return false;
            }
            // Reached when no policy error is set, or when the only one is a name mismatch with
            // name validation off.
            logger.LogWithCode(10304);
            return true;
        }

        /// <summary>
        /// Closes the SslStream before the TcpClient; the finally block clears IsConnected and
        /// raises Closed even if closing threw, and does so on every call.
        /// </summary>
        public void Close()
        {
            try {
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
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
