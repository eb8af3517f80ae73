/*
 * Checks STUN encoding and NAT discovery from the test side. Crc32 recomputes FINGERPRINT
 * independently, and the HMAC is recomputed over the bytes that RFC 5389 says it covers, so the
 * encoder is compared against the standard rather than against itself. Respond is a loopback STUN
 * server on its own background thread that answers only plain binding requests. The last test
 * builds the NAT part of the dependency container by hand, runs discovery against Respond, and
 * then makes a binding for a media transport from the same UDP factory.
 */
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
            // Reflected CRC-32: the register starts as all ones, each byte is shifted out bit by
            // bit with the reflected polynomial 0xEDB88320, and the result is inverted.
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
            request.AddAttribute(new MessageIntegrityAttribute(false) { Password = "VOgYmcXo6WrTqBz/QlBxDz" });
            request.AddAttribute(new FingerprintAttribute());
            byte[] bytes = request.GetBytes();

            // Header 20, USERNAME 4+9+3 padding, MESSAGE-INTEGRITY 4+20, FINGERPRINT 4+4.
            Assert.Equal(68, bytes.Length);
            // The length field excludes the 20-byte header: 68 - 20 = 48.
            Assert.Equal(48, (bytes[2] << 8) | bytes[3]);

            // The HMAC covers the header, whose length then ends with MESSAGE-INTEGRITY, and the
            // attributes before it.
            var signed = bytes.Take(36).ToArray();
            // While the HMAC is computed, the length counts only up to the end of
            // MESSAGE-INTEGRITY: 16 + 24 = 40, not the final 48.
            signed[3] = 40;
            var hmac = new HMACSHA1(Encoding.UTF8.GetBytes("VOgYmcXo6WrTqBz/QlBxDz")).ComputeHash(signed);
            // The 20 HMAC bytes follow the 4-byte MESSAGE-INTEGRITY header at 36, so they are at
            // 40 to 59.
            Assert.Equal(hmac, bytes.Skip(40).Take(20).ToArray());

            // FINGERPRINT's value is the last 4 bytes, big-endian, after its own header at 60 to
            // 63.
            uint fingerprint = (uint)((bytes[64] << 24) | (bytes[65] << 16) | (bytes[66] << 8) | bytes[67]);
            // The CRC covers bytes 0 to 59 with the final length of 48 left in the header and is
            // XORed with the constant RFC 5389 gives for FINGERPRINT.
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
            // 12 bytes are fewer than the 20-byte header, so there is nothing to parse.
            Assert.Null(StunMessage.Parse(bytes.Take(12).ToArray()));

            var request = new StunMessage(MessageProtocol.STUN, MessageType.BindingRequest);
            request.AddAttribute(new UsernameAttribute { Value = "user" });
            // The header declares an 8-byte USERNAME attribute (4 header + 4 value), but 26 bytes
            // leave only 2 value bytes after the attribute header.
            Assert.Null(StunMessage.Parse(request.GetBytes().Take(26).ToArray()));
        }

        /// <summary>
        /// Answers classic binding requests with the sender's MAPPED-ADDRESS, but, having only
        /// 127.0.0.1, none that ask for another address or port.
        /// </summary>
        static void Respond(UdpClient server)
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] request = server.Receive(ref from);
                    // Datagrams that do not parse as STUN are skipped and the loop keeps reading.
                    StunMessage message = StunMessage.Parse(request);
                    if (message == null)
                        continue;
                    var change = (ChangeRequestAttribute)message.GetAttribute(AttributeType.CHANGE_REQUEST);
                    // With one address and port, a request to answer from another cannot be met,
                    // so it gets no answer and the client sees a timeout.
                    if (change != null && (change.ChangeIp || change.ChangePort))
                        continue;
                    // Classic RFC 3489 Binding Response: type 0x0101, length 12, the request's
                    // 16-byte transaction id, then MAPPED-ADDRESS (type 1, length 8, family 1 for
                    // IPv4, port and address).
                    var response = new byte[32];
                    response[0] = 0x01;
                    response[1] = 0x01;
                    response[3] = 12;
                    Array.Copy(request, 4, response, 4, 16);
                    response[21] = 0x01;
                    response[23] = 8;
                    response[25] = 0x01;
                    response[26] = (byte)(from.Port >> 8);
                    response[27] = (byte)from.Port;
                    from.Address.GetAddressBytes().CopyTo(response, 28);
                    // The loop ends only when the test disposes the socket, which surfaces as one
                    // of the two caught exceptions.
                    server.Send(response, response.Length, from);
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>
        /// The NAT part of the library's dependency graph; UDP transports are registered for NAT
        /// through NatTransportFactory as TransportFactoryManager does.
        /// </summary>
        [Fact]
        public void NatDiscoveryAndStunBindingFindTheMappedAddress()
        {
            var c = new DependencyContainer();
            // The transport container exists before the NAT container, because NatTransportFactory
            // needs the NatTransportContainer resolved from c.
            var transports = new TransportFactoryContainer();
            c.AddDependency<ITransportFactoryContainer>(() => transports);
            c.AddDependency<NatTransportContainer>(() => new NatTransportContainer(c));
            // The same factory later creates the media transport, so the binding below is made on
            // a port from 27000 to 27099.
            var udp = new NatTransportFactory(new UDPRealTransportFactory("127.0.0.1", 27000, 27099), c.Resolve<NatTransportContainer>());
            transports.TryAddFactory(udp, TransportShareMode.Exclusive);
            c.AddDependency<INatTransportFactory>(c.Resolve<NatTransportContainer>);
            c.AddDependency<NatRequestSenderFactory>(() => new NatRequestSenderFactory(c));
            c.AddDependency<TraversalMethodFactory>(() => new TraversalMethodFactory(c));
            var nat = new NatManager(c);

            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Background, so a responder blocked in Receive cannot keep the test process
                // alive.
                new Thread(() => Respond(server)) { IsBackground = true }.Start();
                NatInfo info = null;
                var done = new ManualResetEventSlim();
                Assert.True(nat.BeginDiscover("127.0.0.1", "127.0.0.1:" + ((IPEndPoint)server.Client.LocalEndPoint).Port, result =>
                {
                    info = result;
                    done.Set();
                }));

                Assert.True(done.Wait(10000));
                // The responder reports the sender's own loopback address, so there is no NAT. The
                // change requests get no answer, so RFC 3489 discovery ends in a symmetric UDP
                // firewall.
                Assert.Equal(NatType.SymmetricFirewall, info.NatType);
                Assert.Equal(IPAddress.Loopback, info.PublicAddress);

                ITransport media = udp.CreateTransport(false);
                var local = new IPEndPoint(IPAddress.Loopback, media.LocalPort);
                var stun = new NatConfiguration(NatTraversalMethod.STUN, "127.0.0.1:" + ((IPEndPoint)server.Client.LocalEndPoint).Port);
                // The responder echoes the media socket's own endpoint, so the expected mapping is
                // the local endpoint itself.
                Assert.Equal(local, nat.CreateBinding(local, stun, false));
                nat.DeleteBinding(local);
            }
        }
    }
}
