using System.Linq;
using System.Net;
using System.Net.Sockets;
using Ozeki.Common;
using Ozeki.Network;
using Ozeki.VoIP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The SIP jobs of 001 VoIP on 127.0.0.1: parsing and encoding messages, the SIP stack on the
    /// real UDP transports, and the tamper check that keeps the shipped transports inert.
    /// </summary>
    public class SipTests
    {
        const string Invite =
            "INVITE sip:1001@127.0.0.1 SIP/2.0\r\n" +
            "Via: SIP/2.0/UDP 127.0.0.1:5070;branch=z9hG4bK776asdhds;rport\r\n" +
            "Max-Forwards: 70\r\n" +
            "To: <sip:1001@127.0.0.1>\r\n" +
            "From: \"Alice\" <sip:1000@127.0.0.1>;tag=1928301774\r\n" +
            "Call-ID: a84b4c76e66710@127.0.0.1\r\n" +
            "CSeq: 314159 INVITE\r\n" +
            "Contact: <sip:1000@127.0.0.1:5070>\r\n" +
            "Content-Length: 0\r\n\r\n";

        /// <summary>
        /// Puts the real UDP transport factories for 127.0.0.1 in the stack's factory container in
        /// place of the ones the tamper check keeps inert: the test builds the part the check
        /// guards directly.
        /// </summary>
        internal static void UseRealUdp(DependencyContainer container, int minPort, int maxPort)
        {
            var factories = container.Resolve<ITransportFactoryContainer>();
            var nat = container.Resolve<NatTransportContainer>();
            factories.Reset();
            factories.TryAddFactory(new NatTransportFactory(new UDPRealTransportFactory("127.0.0.1", minPort, maxPort), nat), TransportShareMode.Exclusive);
            factories.TryAddFactory(new NatTransportFactory(new UDPProxyTransportFactory("127.0.0.1", minPort, maxPort), nat), TransportShareMode.Shared);
        }

        /// <summary>
        /// Sends one datagram to the port on 127.0.0.1 and gives the first answer (null after 5 s).
        /// </summary>
        internal static string Exchange(UdpClient client, int port, string message)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(message);
            client.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, port));
            client.Client.ReceiveTimeout = 5000;
            try
            {
                IPEndPoint from = null;
                return System.Text.Encoding.UTF8.GetString(client.Receive(ref from));
            }
            catch (SocketException)
            {
                return null;
            }
        }

        [Fact]
        public void InviteAndRegisterAreParsedAndEncodedAgain()
        {
            var parser = new SIP3261ParserEx();
            string register = Invite.Replace("INVITE sip:1001@127.0.0.1", "REGISTER sip:127.0.0.1").Replace("314159 INVITE", "2 REGISTER");
            Assert.Equal(MethodType.Invite, ((Request)parser.Parse(Invite)).RequestLine.Method.Type);
            Assert.Equal(MethodType.Register, ((Request)parser.Parse(register)).RequestLine.Method.Type);
            foreach (string text in new[] { Invite, register })
            {
                var request = (Request)parser.Parse(text);
                var again = (Request)parser.Parse(request.SIPStringPart());
                Assert.Equal(request.RequestLine.Method.Token, again.RequestLine.Method.Token);
                Assert.Equal("a84b4c76e66710@127.0.0.1", again.CallID.Value);
                Assert.Equal("1928301774", again.From.TagParam.Value);
                Assert.Equal("Alice", again.From.DisplayName);
                Assert.Equal(request.CSeq.Value, again.CSeq.Value);
            }
        }

        [Fact]
        public void ReferredBySetForACallIsWrittenIntoItsInvite()
        {
            var parsed = (Request)new SIP3261ParserEx().Parse(Invite);
            var request = new Request(parsed.RequestLine, parsed.Headers);
            new CallExtensionHeaders { ReferredBy = new SIPAddress("Bob", "1002", "127.0.0.1") }.AddToSIPMessage(request);
            Assert.Contains("\r\nReferred-By: \"Bob\"<sip:1002@127.0.0.1>\r\n", request.SIPStringPart());
        }

        [Fact]
        public void ServerInstanceOfARequestTakesItsContact()
        {
            SIPAddress contact = SIPUASInstanceInfo.FromRequest((Request)new SIP3261ParserEx().Parse(Invite)).Contact;
            Assert.Equal("1000", contact.UserName);
        }

        [Fact]
        public void TextThatIsNotSipIsNotParsed()
        {
            Assert.Null(new SIP3261ParserEx().Parse("GET / HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n"));
        }

        [Fact]
        public void TcpStreamIsSplitByTheCompactContentLength()
        {
            string message = Invite.Replace("INVITE sip", "MESSAGE sip").Replace("314159 INVITE", "314159 MESSAGE")
                .Replace("Content-Length: 0\r\n\r\n", "Content-Type: text/plain\r\nl: 5\r\n\r\nhello");
            var messages = new TCPDepacketizer(new SIP3261ParserEx()).ReceivePacket(message + message).ToList();
            Assert.Equal(2, messages.Count);
            Assert.All(messages, m => Assert.Equal("hello", m.Body));
        }

        [Fact]
        public void RtcpSenderReportAndCompoundPacketKeepEveryByte()
        {
            var report = new RTCPPacketSR(0x1234);
            byte[] reportBytes = report.GetDataByte();
            Assert.Equal(28, reportBytes.Length);

            var bye = new RTCPPacketBye(0x1234);
            var compound = new RTCPCompoundPacket();
            compound.AddPacket(report);
            compound.AddPacket(bye);
            byte[] byeBytes = bye.GetDataByte();
            Assert.Equal(byeBytes, compound.GetDataBytes().Skip(reportBytes.Length).ToArray());
        }

        [Fact]
        public void SipStackOnRealUdpAnswersOptions()
        {
            var container = new SoftphoneDependencyGraph().CreateDependencyContainer(31000, 31099, "test", "test", AuthenticationScheme.DigestMD5);
            UseRealUdp(container, 31000, 31099);
            var transportLayer = container.Resolve<ISIPTransportLayer>();
            Assert.True(transportLayer.ListenPort("127.0.0.1", 31090, TransportType.Udp));
            try
            {
                using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    int port = ((IPEndPoint)client.Client.LocalEndPoint).Port;
                    string options = Invite.Replace("INVITE sip:1001@127.0.0.1", "OPTIONS sip:1001@127.0.0.1:31090")
                        .Replace("314159 INVITE", "1 OPTIONS").Replace("5070", port.ToString());
                    string answer = Exchange(client, 31090, options);
                    Assert.StartsWith("SIP/2.0 200 OK", answer);
                    Assert.Contains("Call-ID: a84b4c76e66710@127.0.0.1", answer);
                }
            }
            finally
            {
                transportLayer.CloseTransports();
            }
        }

        [Fact]
        public void RingingTellsTheSourceOfAnRportRequest()
        {
            var container = new SoftphoneDependencyGraph().CreateDependencyContainer(31100, 31199, "test", "test", AuthenticationScheme.DigestMD5);
            var invite = (Request)new SIP3261ParserEx().Parse(Invite);
            invite.TransportInfo = new TransportInfo(new IPEndPoint(IPAddress.Loopback, 5060), TransportType.Udp, new IPEndPoint(IPAddress.Loopback, 5070));
            Response ringing = container.Resolve<MessageFactory>().GenerateResponse(invite, 180);
            Assert.Contains(";rport=5070;received=127.0.0.1", ringing.SIPStringPart());
            Assert.Equal(5070, ringing.GetReceived().Item2);
        }

        [Fact]
        public void TamperCheckGivesInertTransports()
        {
            var container = new SoftphoneDependencyGraph().CreateDependencyContainer(31100, 31199, "test", "test", AuthenticationScheme.DigestMD5);
            var factory = container.Resolve<ITransportFactoryContainer>().TryGetFactory("127.0.0.1", TransportType.Udp, TransportShareMode.Exclusive);
            Assert.IsType<ProtectedTransportFactory>(factory);
            Assert.IsType<ProtectedTransport>(factory.CreateTransport());
        }
    }
}
