using System;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Ozeki.Common;
using Ozeki.Network;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The transport jobs of 001 Network on 127.0.0.1: the factory registry with UDP, TCP and TLS.
    /// </summary>
    public class TransportTests
    {
        /// <summary>
        /// Waits for the first packet the transport receives.
        /// </summary>
        internal static Func<string> Receiver(ITransport transport)
        {
            string text = null;
            var received = new ManualResetEventSlim();
            transport.PacketReceived += (s, e) =>
            {
                text = Encoding.UTF8.GetString(e.Item.Item2);
                received.Set();
            };
            return () => received.Wait(5000) ? text : null;
        }

        [Theory]
        [InlineData(TransportShareMode.Exclusive)]
        [InlineData(TransportShareMode.Shared)]
        public void UdpTransportsOfTheRegistrySendToEachOther(TransportShareMode mode)
        {
            var container = new TransportFactoryContainer();
            ITransportFactory factory = mode == TransportShareMode.Exclusive
                ? new UDPRealTransportFactory("127.0.0.1", 27100, 27199)
                : new UDPProxyTransportFactory("127.0.0.1", 27200, 27299);
            Assert.True(container.TryAddFactory(factory, mode));
            Assert.False(container.TryAddFactory(factory, mode));
            Assert.Same(factory, container.TryGetFactory("127.0.0.1", TransportType.Udp, mode));

            ITransport a = container.CreateTransport("127.0.0.1", TransportType.Udp, mode);
            ITransport b = container.CreateTransport("127.0.0.1", TransportType.Udp, mode);
            Assert.True(a.Connect("127.0.0.1", b.LocalPort));
            Assert.True(b.Connect("127.0.0.1", a.LocalPort));
            var atB = Receiver(b);
            var atA = Receiver(a);

            a.Send(new StringPacket("INVITE"));
            Assert.Equal("INVITE", atB());
            b.Send(new StringPacket("SIP/2.0 200 OK"));
            Assert.Equal("SIP/2.0 200 OK", atA());

            container.RemoveTransport(a);
            container.RemoveTransport(b);
            factory.Close();
        }

        [Fact]
        public void TcpTransportConnectsToAListeningPort()
        {
            var factory = new TCPTransportFactory("127.0.0.1", 27300, 27399);
            ITransport accepted = null;
            Func<string> atServer = null;
            var accept = new ManualResetEventSlim();
            Assert.True(factory.ListenPort(27350, (s, e) =>
            {
                accepted = e.Item;
                atServer = Receiver(accepted);
                accept.Set();
            }));
            Assert.False(factory.ListenPort(27350, (s, e) => { }));

            ITransport client = factory.CreateTransport(false);
            var atClient = Receiver(client);
            Assert.True(client.Connect("127.0.0.1", 27350));
            Assert.True(accept.Wait(5000));

            client.Send(new StringPacket("REGISTER"));
            Assert.Equal("REGISTER", atServer());
            accepted.Send(new StringPacket("SIP/2.0 401 Unauthorized"));
            Assert.Equal("SIP/2.0 401 Unauthorized", atClient());

            Assert.Equal(UnsubscribePortResult.Success, factory.UnsubscribeListenPort(27350, null));
            factory.Close();
        }

        [Fact]
        public void TlsClientRefusesAServerCertificateItCannotTrust()
        {
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var factory = new TLSTransportFactory("127.0.0.1", 27400, 27499)
                {
                    Certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1))
                };
                Assert.True(factory.ListenPort(27450, (s, e) => { }));

                ITransport client = factory.CreateTransport(false);
                Assert.False(client.Connect("127.0.0.1", 27450));
                factory.Close();
            }
        }
    }
}
