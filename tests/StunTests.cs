using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Ozeki.Common;
using Ozeki.Network;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The STUN jobs of 001 Network: the wire format with MESSAGE-INTEGRITY and FINGERPRINT
    /// (RFC 5389 15.4, 15.5), NAT discovery (RFC 3489) and a STUN binding against a STUN responder
    /// on 127.0.0.1.
    /// </summary>
    public class StunTests
    {
        /// <summary>
        /// CRC-32 (ISO-HDLC), as FINGERPRINT uses it.
        /// </summary>
        static uint Crc32(byte[] data, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }

        [Fact]
        public void IntegrityAndFingerprintCoverTheMessageAsRfc5389Says()
        {
            var request = new StunMessage(MessageProtocol.STUN, MessageType.BindingRequest);
            request.AddAttribute(new UsernameAttribute { Value = "evtj:h6vY" });
            request.AddAttribute(new MessageIntegrityAttribute(false) { Password = "VOkJxbRl1RmTxUk/WvJxBt" });
            request.AddAttribute(new FingerprintAttribute());
            byte[] bytes = request.GetBytes();

            // Header 20, USERNAME 4+9+3 padding, MESSAGE-INTEGRITY 4+20, FINGERPRINT 4+4.
            Assert.Equal(68, bytes.Length);
            Assert.Equal(48, (bytes[2] << 8) | bytes[3]);

            // The HMAC covers the header, whose length then ends with MESSAGE-INTEGRITY, and the
            // attributes before it.
            var signed = bytes.Take(36).ToArray();
            signed[3] = 40;
            var hmac = new HMACSHA1(Encoding.UTF8.GetBytes("VOkJxbRl1RmTxUk/WvJxBt")).ComputeHash(signed);
            Assert.Equal(hmac, bytes.Skip(40).Take(20).ToArray());

            uint fingerprint = (uint)((bytes[64] << 24) | (bytes[65] << 16) | (bytes[66] << 8) | bytes[67]);
            Assert.Equal(Crc32(bytes, 60) ^ 0x5354554E, fingerprint);

            StunMessage parsed = StunMessage.Parse(bytes);
            Assert.Equal(request.TransactionId, parsed.TransactionId);
            Assert.Equal("evtj:h6vY", ((UsernameAttribute)parsed.GetAttribute(AttributeType.USERNAME)).Value);
            Assert.True(parsed.ContainsAttribute(AttributeType.MESSAGE_INTEGRITY));
            Assert.True(parsed.ContainsAttribute(AttributeType.FINGERPRINT));
        }

        [Fact]
        public void TruncatedMessagesParseToNull()
        {
            var bytes = new StunMessage(MessageProtocol.STUN, MessageType.BindingRequest).GetBytes();
            Assert.Null(StunMessage.Parse(bytes.Take(12).ToArray()));

            var request = new StunMessage(MessageProtocol.STUN, MessageType.BindingRequest);
            request.AddAttribute(new UsernameAttribute { Value = "user" });
            Assert.Null(StunMessage.Parse(request.GetBytes().Take(26).ToArray()));
        }

        /// <summary>
        /// Answers classic binding requests with the sender's MAPPED-ADDRESS (its address, or the
        /// mapped one that a NAT in between would give it) and the CHANGED-ADDRESS if one is given,
        /// but, having only 127.0.0.1, none that ask for another address or port.
        /// </summary>
        static void Respond(UdpClient server, IPAddress mapped = null, IPEndPoint changed = null)
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] request = server.Receive(ref from);
                    StunMessage message = StunMessage.Parse(request);
                    if (message == null)
                        continue;
                    var change = (ChangeRequestAttribute)message.GetAttribute(AttributeType.CHANGE_REQUEST);
                    if (change != null && (change.ChangeIp || change.ChangePort))
                        continue;
                    var response = new byte[changed == null ? 32 : 44];
                    response[0] = 0x01;
                    response[1] = 0x01;
                    response[3] = (byte)(response.Length - 20);
                    Array.Copy(request, 4, response, 4, 16);
                    Address(response, 20, 0x0001, new IPEndPoint(mapped ?? from.Address, from.Port));
                    if (changed != null)
                        Address(response, 32, 0x0005, changed);
                    server.Send(response, response.Length, from);
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (NullReferenceException)
            {
                // Receive on a UdpClient that the test has disposed between two requests.
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>
        /// A STUN address attribute (type, length 8, family IPv4, port, address) at the offset.
        /// </summary>
        static void Address(byte[] message, int offset, int type, IPEndPoint ep)
        {
            message[offset + 1] = (byte)type;
            message[offset + 3] = 8;
            message[offset + 5] = 0x01;
            message[offset + 6] = (byte)(ep.Port >> 8);
            message[offset + 7] = (byte)ep.Port;
            ep.Address.GetAddressBytes().CopyTo(message, offset + 8);
        }

        /// <summary>
        /// The NAT part of the library's dependency graph on UDP ports first to last; UDP transports
        /// are registered for NAT through NatTransportFactory as TransportFactoryManager does.
        /// </summary>
        internal static DependencyContainer NatContainer(int first, int last, out NatTransportFactory udp)
        {
            var c = new DependencyContainer();
            var transports = new TransportFactoryContainer();
            c.AddDependency<ITransportFactoryContainer>(() => transports);
            c.AddDependency<NatTransportContainer>(() => new NatTransportContainer(c));
            udp = new NatTransportFactory(new UDPRealTransportFactory("127.0.0.1", first, last), c.Resolve<NatTransportContainer>());
            transports.TryAddFactory(udp, TransportShareMode.Exclusive);
            c.AddDependency<INatTransportFactory>(c.Resolve<NatTransportContainer>);
            c.AddDependency<NatRequestSenderFactory>(() => new NatRequestSenderFactory(c));
            c.AddDependency<TraversalMethodFactory>(() => new TraversalMethodFactory(c));
            return c;
        }

        /// <summary>
        /// What NAT discovery from 127.0.0.1 with the STUN server finds.
        /// </summary>
        static NatInfo Discover(NatManager nat, UdpClient server)
        {
            NatInfo info = null;
            var done = new ManualResetEventSlim();
            Assert.True(nat.BeginDiscover("127.0.0.1", server.Client.LocalEndPoint.ToString(), result =>
            {
                info = result;
                done.Set();
            }));
            Assert.True(done.Wait(10000));
            return info;
        }

        [Fact]
        public void NatDiscoveryAndStunBindingFindTheMappedAddress()
        {
            var nat = new NatManager(NatContainer(27000, 27099, out var udp));

            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                new Thread(() => Respond(server)) { IsBackground = true }.Start();
                var info = Discover(nat, server);
                Assert.Equal(NatType.SymmetricFirewall, info.NatType);
                Assert.Equal(IPAddress.Loopback, info.PublicAddress);

                ITransport media = udp.CreateTransport(false);
                var local = new IPEndPoint(IPAddress.Loopback, media.LocalPort);
                var stun = new NatConfiguration(NatTraversalMethod.STUN, "127.0.0.1:" + ((IPEndPoint)server.Client.LocalEndPoint).Port);
                Assert.Equal(local, nat.CreateBinding(local, stun, false));
                nat.DeleteBinding(local);
            }
        }

        /// <summary>
        /// Behind a symmetric NAT each server sees another mapped address: the first server's
        /// changed address (test I again) sees 127.0.0.3 where the first saw 127.0.0.2.
        /// </summary>
        [Fact]
        public void NatDiscoveryFindsASymmetricNat()
        {
            var nat = new NatManager(NatContainer(27400, 27499, out _));
            using (var first = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var second = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                new Thread(() => Respond(first, IPAddress.Parse("127.0.0.2"), (IPEndPoint)second.Client.LocalEndPoint)) { IsBackground = true }.Start();
                new Thread(() => Respond(second, IPAddress.Parse("127.0.0.3"))) { IsBackground = true }.Start();
                Assert.Equal(NatType.SymmetricNAT, Discover(nat, first).NatType);
            }
        }
    }
}
