/*
 * Tests registration on a loopback PBX with hand-built REGISTER requests over UDP. The first
 * request gets a 401 challenge, the MD5 digest for a chosen password is computed from it, and the
 * request is sent again with CSeq 2. LoopbackPbx checks every extension against the password
 * "secret" and records each ID whose REGISTER reaches OnRegisterReceived. Another test checks that
 * setting CallFilter throws a licence error with code 30007.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Ozeki.Network;
using Ozeki.VoIP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The PBX jobs of 001 VoIP on 127.0.0.1: registration with digest authentication, and the
    /// licence check of the call filter.
    /// </summary>
    public class PbxTests
    {
        /// <summary>
        /// The PBX of the README's library example: it listens on a loopback port and takes the
        /// registration of any extension whose password is "secret".
        /// </summary>
        internal class LoopbackPbx : PBXBase
        {
            readonly int _port;
            public readonly List<string> Registered = new List<string>();

            /// <summary>
            /// StartPbx below hands the same port+1..port+99 range to UseRealUdp.
            /// </summary>
            public LoopbackPbx(int port) : base(port + 1, port + 99)
            {
                _port = port;
            }

            protected override void OnStart()
            {
                // SIP listens on the loopback address at the given port itself, just below that
                // range.
                SetListenPort("127.0.0.1", _port, TransportType.Udp);
            }

            protected override AuthenticationResult OnAuthenticationRequest(ISIPExtension extension, RequestAuthenticationInfo requestAuthInfo)
            {
                // Every extension shares the password "secret"; any other gives the 403 that
                // WrongPasswordIsRefused expects.
                return extension.CheckPassword(requestAuthInfo.AuthName, "secret", requestAuthInfo);
            }

            protected override RegisterResult OnRegisterReceived(ISIPExtension extension, SIPAddress from, int expires)
            {
                // WrongPasswordIsRefused expects this list to stay empty, so only authenticated
                // registers reach this point.
                Registered.Add(extension.ExtensionID);
                return base.OnRegisterReceived(extension, from, expires);
            }
        }

        /// <summary>
        /// The PBX on the real UDP transports (behind the tamper check), started.
        /// </summary>
        internal static LoopbackPbx StartPbx(int port)
        {
            var pbx = new LoopbackPbx(port);
            SipTests.UseRealUdp(pbx.DependencyGraph, port + 1, port + 99);
            pbx.Start();
            return pbx;
        }

        /// <summary>
        /// Both requests keep the same Call-ID and tag. The CSeq also goes into the branch, so each
        /// request opens its own transaction. Via and Contact carry the client port so answers come
        /// back to the same socket.
        /// </summary>
        static string Register(int clientPort, int cseq, string authorization = null)
        {
            return "REGISTER sip:127.0.0.1 SIP/2.0\r\n" +
                   "Via: SIP/2.0/UDP 127.0.0.1:" + clientPort + ";branch=z9hG4bKreg" + cseq + ";rport\r\n" +
                   "Max-Forwards: 70\r\n" +
                   "To: <sip:1000@127.0.0.1>\r\n" +
                   "From: <sip:1000@127.0.0.1>;tag=reg\r\n" +
                   "Call-ID: register-1000@127.0.0.1\r\n" +
                   "CSeq: " + cseq + " REGISTER\r\n" +
                   "Contact: <sip:1000@127.0.0.1:" + clientPort + ">\r\n" +
                   (authorization != null ? "Authorization: " + authorization + "\r\n" : "") +
                   "Expires: 60\r\n" +
                   "Content-Length: 0\r\n\r\n";
        }

        /// <summary>
        /// REGISTER of 1000, answered by the challenge, then again with the digest of the password;
        /// gives the last answer.
        /// </summary>
        static string RegisterWithPassword(int pbxPort, string password)
        {
            // Port 0 lets the system pick a free local port, which is read back on the next line.
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int clientPort = ((IPEndPoint)client.Client.LocalEndPoint).Port;
                string challenge = SipTests.Exchange(client, pbxPort, Register(clientPort, 1));
                Assert.StartsWith("SIP/2.0 401", challenge);

                // The challenge is parsed to take the nonce data from its WWW-Authenticate header.
                var response = (Response)new SIP3261ParserEx().Parse(challenge);
                // The digest covers the method and request URI of the Register request line and
                // user 1000, with no qop.
                Credentials credentials = new DigestMD5WithoutQopScheme().ComputeCredentials(
                    response.GetHeader<WWWAuthenticate>().Challenge, "REGISTER", "sip:127.0.0.1", "1000", password, null);
                return SipTests.Exchange(client, pbxPort, Register(clientPort, 2, credentials.SIPStringPart()));
            }
        }

        [Fact]
        public void PbxOnLoopbackAcceptsRegisterWithDigest()
        {
            var pbx = StartPbx(31200);
            try
            {
                // With "secret" the final answer is 200, echoes the 60-second expiry, and records
                // exactly one registration, for 1000.
                string answer = RegisterWithPassword(31200, "secret");
                Assert.StartsWith("SIP/2.0 200", answer);
                Assert.Contains("Expires: 60", answer);
                Assert.Equal(new[] { "1000" }, pbx.Registered);
            }
            finally
            {
                pbx.Stop();
            }
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            var pbx = StartPbx(31300);
            try
            {
                // A wrong password reaches the PBX's password check and is answered with 403.
                Assert.StartsWith("SIP/2.0 403", RegisterWithPassword(31300, "guess"));
                Assert.Empty(pbx.Registered);
            }
            finally
            {
                pbx.Stop();
            }
        }

        [Fact]
        public void CallFilterNeedsAFullLicence()
        {
            var extensions = new CallManagerExtensions();
            // Setting CallFilter, even to null, is enough to raise the licence check.
            var error = Assert.Throws<Ozeki.Common.LicenseException>(() => extensions.CallFilter = null);
            Assert.Equal(30007, error.ErrorCode);
        }
    }
}
