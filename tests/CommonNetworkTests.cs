using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Ozeki;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rest of the jobs of 001 Common and Network: the OS-dependent resolver, the file, rotating
    /// and syslog log sinks, TLS on loopback and a TURN allocation with a send indication.
    /// Ports 28000-28999.
    /// </summary>
    public class CommonNetworkTests
    {
        [Fact]
        public void OsDependentResolverFindsTheAndroidWaveFactories()
        {
            Assert.IsType<AndroidWaveInFactory>(CommonDependencyResolver.Resolve<IWaveInFactorySelector>());
            Assert.IsType<AndroidWaveOutFactory>(CommonDependencyResolver.Resolve<IWaveOutFactorySelector>());
            Assert.Null(CommonDependencyResolver.Resolve<IWaveIn>());
        }

        static LogEvent Event(string message) => new LogEvent("SDK", LogLevel.Warning, "VoIPSDK.Network.UDP", 10011, message);

        [Fact]
        public void FileLoggerCreatesItsFolderAppendsOrStartsAnew()
        {
            var dir = Path.Combine(Path.GetTempPath(), "filelog-" + Guid.NewGuid().ToString("N"));
            var path = Path.Combine(dir, "sub", "sdk.log");
            foreach (var (text, append) in new[] { ("one", false), ("two", true) })
            {
                var logger = new DefaultFileLogger(path, append);
                logger.Append(Event(text));
                logger.Close();
            }
            Assert.Collection(File.ReadAllLines(path),
                l => Assert.EndsWith("|  10011|Network.UDP -- one", l),
                l => Assert.EndsWith("|  10011|Network.UDP -- two", l));

            var again = new DefaultFileLogger(path);
            again.Append(Event("three"));
            again.Close();
            Assert.EndsWith("-- three", File.ReadAllLines(path).Single());
            Directory.Delete(dir, true);
        }

        [Fact]
        public void LogRotatorMovesOnAfterFourMebibytesAndResumesTheNewestFile()
        {
            var dir = Path.Combine(Path.GetTempPath(), "rotate-" + Guid.NewGuid().ToString("N"));
            var rotator = new LogRotator(dir);
            var line = new string('x', 65536);
            for (int i = 0; i < 65; i++)
                rotator.Append(Event(line));
            rotator.Close();

            rotator = new LogRotator(dir);
            rotator.Append(Event("resumed"));
            rotator.Close();

            Assert.Equal(64, File.ReadAllLines(Path.Combine(dir, "log1.txt")).Length);
            Assert.Equal(new[] { line, "resumed" }, File.ReadAllLines(Path.Combine(dir, "log2.txt")));
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// SysLogLogger sends from the host's first non-loopback address to port 514; the test puts
        /// in the client it would make, bound to 127.0.0.1 and aimed at the test's listener.
        /// </summary>
        [Fact]
        public void SysLogLoggerSendsAPriorityHeaderAndTheMessage()
        {
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 28300)))
            {
                var logger = new SysLogLogger("127.0.0.1");
                typeof(SysLogLogger).GetField("client", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(logger, new SysLogClient(IPAddress.Loopback) { RemoteIp = "127.0.0.1", RemotePort = 28300 });
                logger.Append(Event("Disk full"));

                var received = listener.ReceiveAsync();
                Assert.True(received.Wait(5000));
                Assert.Matches("^<" + (8 + (int)LogLevel.Warning) + @">\S+ \d\d \d\d:\d\d:\d\d " + Regex.Escape(Dns.GetHostName()) + " Disk full$",
                    Encoding.ASCII.GetString(received.Result.Buffer));
                logger.Close();
            }
        }

        /// <summary>
        /// The client trusts the server through a test CA in the user's root store, taken out again
        /// at the end.
        /// </summary>
        [Fact]
        public void TlsTransportsSendBothWaysWithATrustedCertificate()
        {
            using (var caKey = RSA.Create(2048))
            using (var serverKey = RSA.Create(2048))
            using (var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                var caRequest = new CertificateRequest("CN=Test CA " + Guid.NewGuid(), caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                var ca = caRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
                var request = new CertificateRequest("CN=127.0.0.1", serverKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                var server = request.Create(ca, DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(12), new byte[] { 1, 2, 3, 4 }).CopyWithPrivateKey(serverKey);

                root.Open(OpenFlags.ReadWrite);
                root.Add(new X509Certificate2(ca.Export(X509ContentType.Cert)));
                var factory = new TLSTransportFactory("127.0.0.1", 28100, 28199) { Certificate = server };
                try
                {
                    ITransport accepted = null;
                    Func<string> atServer = null;
                    var accept = new ManualResetEventSlim();
                    Assert.True(factory.ListenPort(28150, (s, e) =>
                    {
                        accepted = e.Item;
                        atServer = TransportTests.Receiver(accepted);
                        accept.Set();
                    }));

                    ITransport client = factory.CreateTransport(false);
                    var atClient = TransportTests.Receiver(client);
                    Assert.True(client.Connect("127.0.0.1", 28150));
                    Assert.True(accept.Wait(5000));

                    client.Send(new StringPacket("REGISTER sips:127.0.0.1"));
                    Assert.Equal("REGISTER sips:127.0.0.1", atServer());
                    accepted.Send(new StringPacket("SIP/2.0 200 OK"));
                    Assert.Equal("SIP/2.0 200 OK", atClient());
                    factory.Remove(client);
                }
                finally
                {
                    factory.UnsubscribeListenPort(28150, null);
                    factory.Close();
                    root.Remove(ca);
                }
            }
        }

        /// <summary>
        /// STUN attribute bytes: type, length, value, padding to 4 bytes.
        /// </summary>
        static byte[] Attribute(int type, byte[] value)
        {
            var bytes = new byte[4 + (value.Length + 3) / 4 * 4];
            bytes[0] = (byte)(type >> 8);
            bytes[1] = (byte)type;
            bytes[3] = (byte)value.Length;
            value.CopyTo(bytes, 4);
            return bytes;
        }

        /// <summary>
        /// An IPv4 XOR address value (RFC 5389 15.2): family 1, port and address XORed with the
        /// magic cookie 0x2112A442. The same XOR reads it back.
        /// </summary>
        static byte[] XorAddress(IPEndPoint ep)
        {
            var cookie = new byte[] { 0x21, 0x12, 0xA4, 0x42 };
            var address = ep.Address.GetAddressBytes();
            return new byte[] { 0, 1, (byte)((ep.Port >> 8) ^ 0x21), (byte)(ep.Port ^ 0x12) }
                .Concat(address.Select((b, i) => (byte)(b ^ cookie[i]))).ToArray();
        }

        static IPEndPoint ReadXorAddress(byte[] value)
        {
            var plain = XorAddress(new IPEndPoint(new IPAddress(value.Skip(4).Take(4).ToArray()), (value[2] << 8) | value[3]));
            return new IPEndPoint(new IPAddress(plain.Skip(4).ToArray()), (plain[2] << 8) | plain[3]);
        }

        /// <summary>
        /// The attributes of a STUN message by type.
        /// </summary>
        static Dictionary<int, byte[]> Attributes(byte[] message)
        {
            var result = new Dictionary<int, byte[]>();
            for (int offset = 20; offset + 4 <= message.Length;)
            {
                int type = (message[offset] << 8) | message[offset + 1], length = (message[offset + 2] << 8) | message[offset + 3];
                result[type] = message.Skip(offset + 4).Take(length).ToArray();
                offset += 4 + (length + 3) / 4 * 4;
            }
            return result;
        }

        /// <summary>
        /// A TURN server cut down from RFC 5766 (no authentication without a user, one allocation): Allocate
        /// (6.2) answers with XOR-RELAYED-ADDRESS, LIFETIME and XOR-MAPPED-ADDRESS;
        /// CreatePermission (9.2) installs the peer's address; the DATA of a Send indication (10.2)
        /// goes from the relayed address to a permitted XOR-PEER-ADDRESS. With a user, an Allocate
        /// without that USERNAME and a MESSAGE-INTEGRITY is challenged (RFC 5389 10.2.2): 401 with
        /// REALM and NONCE.
        /// </summary>
        static void Turn(UdpClient server, UdpClient relay, string user = null)
        {
            var permitted = new HashSet<IPAddress>();
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] message = server.Receive(ref from);
                    // A message the server cannot read (too short, or an attribute too short) is dropped.
                    if (message.Length < 20 || Attributes(message).TryGetValue(0x0012, out var peer) && peer.Length < 8)
                        continue;
                    int type = (message[0] << 8) | message[1];
                    var attributes = Attributes(message);
                    byte[] body;
                    byte error = 0;
                    if (type == 0x0003 && user != null && !(attributes.TryGetValue(0x0006, out var name) && Encoding.UTF8.GetString(name) == user && attributes.ContainsKey(0x0008)))
                    {
                        error = 0x10;
                        body = Attribute(0x0009, new byte[] { 0, 0, 4, 1 }).Concat(Attribute(0x0014, Encoding.ASCII.GetBytes("loopback")))
                            .Concat(Attribute(0x0015, Encoding.ASCII.GetBytes("n0nce"))).ToArray();
                    }
                    else if (type == 0x0003 && attributes.TryGetValue(0x0019, out var transport) && transport[0] == 17)
                        body = Attribute(0x0016, XorAddress((IPEndPoint)relay.Client.LocalEndPoint))
                            .Concat(Attribute(0x000D, new byte[] { 0, 0, 0x02, 0x58 }))
                            .Concat(Attribute(0x0020, XorAddress(from))).ToArray();
                    else if (type == 0x0008 && attributes.ContainsKey(0x0012))
                    {
                        permitted.Add(ReadXorAddress(attributes[0x0012]).Address);
                        body = new byte[0];
                    }
                    else
                    {
                        if (type == 0x0016 && attributes.ContainsKey(0x0012) && attributes.ContainsKey(0x0013)
                            && permitted.Contains(ReadXorAddress(attributes[0x0012]).Address))
                            relay.Send(attributes[0x0013], attributes[0x0013].Length, ReadXorAddress(attributes[0x0012]));
                        continue;
                    }
                    var response = new byte[] { 0x01, (byte)(message[1] | error), (byte)(body.Length >> 8), (byte)body.Length }
                        .Concat(message.Skip(4).Take(16)).Concat(body).ToArray();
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
        /// The NAT part of the library's dependency graph, as in StunTests.
        /// </summary>
        [Fact]
        public void TurnAllocatesARelayAndSendsThroughIt()
        {
            var c = new DependencyContainer();
            var transports = new TransportFactoryContainer();
            c.AddDependency<ITransportFactoryContainer>(() => transports);
            c.AddDependency<NatTransportContainer>(() => new NatTransportContainer(c));
            var udp = new NatTransportFactory(new UDPRealTransportFactory("127.0.0.1", 28000, 28099), c.Resolve<NatTransportContainer>());
            transports.TryAddFactory(udp, TransportShareMode.Exclusive);
            c.AddDependency<INatTransportFactory>(c.Resolve<NatTransportContainer>);
            c.AddDependency<NatRequestSenderFactory>(() => new NatRequestSenderFactory(c));
            c.AddDependency<TraversalMethodFactory>(() => new TraversalMethodFactory(c));

            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 28200)))
            using (var relay = new UdpClient(new IPEndPoint(IPAddress.Loopback, 28201)))
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 28202)))
            {
                new Thread(() => Turn(server, relay)) { IsBackground = true }.Start();
                ITransport media = udp.CreateTransport(false);
                var local = new IPEndPoint(IPAddress.Loopback, media.LocalPort);
                var turnServer = new IPEndPoint(IPAddress.Loopback, 28200);

                var nat = new NatManager(c);
                Assert.Equal(relay.Client.LocalEndPoint, nat.CreateBinding(local, new NatConfiguration(NatTraversalMethod.TURN, "127.0.0.1:28200"), false));
                nat.DeleteBinding(local);

                var turn = (TurnMethod)c.Resolve<TraversalMethodFactory>().Create(local, new NatConfiguration(NatTraversalMethod.TURN, "127.0.0.1:28200"));
                Assert.Equal(relay.Client.LocalEndPoint, turn.GetPublicAddress());
                Assert.True(Task.Run(() => turn.SendCreatePermission("127.0.0.1")).Wait(5000));

                var send = new SendIndication(Encoding.ASCII.GetBytes("RTP payload"));
                var peerAddress = (XorPeerAddressAttribute)send.Request.GetAttribute(AttributeType.XOR_PEER_ADDRESS);
                peerAddress.Address = IPAddress.Loopback;
                peerAddress.Port = 28202;
                c.Resolve<INatTransportFactory>().CreateNatTransport(local, turnServer).SendStunRequest(send.Request);

                var received = peer.ReceiveAsync();
                Assert.True(received.Wait(5000));
                Assert.Equal("RTP payload", Encoding.ASCII.GetString(received.Result.Buffer));
                Assert.Equal(relay.Client.LocalEndPoint, received.Result.RemoteEndPoint);
                turn.Close();
                udp.Close();
            }
        }

        [Fact]
        public void TurnAnswersTheChallengeWithTheConfiguredCredentials()
        {
            var c = StunTests.NatContainer(28400, 28499, out var udp);
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var relay = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                new Thread(() => Turn(server, relay, "alice")) { IsBackground = true }.Start();
                var local = new IPEndPoint(IPAddress.Loopback, udp.CreateTransport(false).LocalPort);
                var config = new NatConfiguration { TraversalMethodType = NatTraversalMethod.TURN, StunServer = new NatRemoteServer(server.Client.LocalEndPoint.ToString(), "alice", "secret") };
                var turn = c.Resolve<TraversalMethodFactory>().Create(local, config);
                Assert.Equal(relay.Client.LocalEndPoint, turn.GetPublicAddress());
                turn.Close();
                udp.Close();
            }
        }
    }

    /// <summary>
    /// The console is the phone's (DevicePhone reads it), so this test runs with the phone.
    /// </summary>
    [Collection("Phone")]
    public class ConsoleLoggerTests
    {
        readonly DevicePhone _phone;

        public ConsoleLoggerTests(DevicePhone phone)
        {
            _phone = phone;
        }

        [Fact]
        public void ConsoleLoggerPrintsTheLoggerCodeAndMessage()
        {
            int mark = _phone.Mark;
            new ConsoleLogger().Append(new LogEvent("SDK", LogLevel.Warning, "VoIPSDK.Network.UDP", 10011, "Not expected operation."));
            _phone.WaitFor(@"^VoIPSDK\.Network\.UDP 10011 Not expected operation\.$", mark);
        }
    }
}
