using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using Ozeki.VoIP;
using Xunit;
using Encoding = System.Text.Encoding;

namespace Tests
{
    /// <summary>
    /// A softphone line of 001 VoIP (real UDP transports on 127.0.0.1, behind the tamper check)
    /// registers with a small registrar in the test that challenges it with MD5 digest, with and
    /// without qop, and checks the digest itself (RFC 2617).
    /// </summary>
    public class LineRegistrationTests
    {
        static string Md5(string text)
        {
            return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        static string Param(string header, string name)
        {
            var match = Regex.Match(header, name + "=\"?([^\",]*)\"?");
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// The answer to a request: its Via, From, To (with a tag), Call-ID and CSeq, and the lines
        /// given.
        /// </summary>
        internal static string Answer(string request, string statusLine, string lines = "")
        {
            string head = statusLine + "\r\n";
            foreach (string line in request.Split("\r\n"))
            {
                if (line.StartsWith("Via:") || line.StartsWith("From:") || line.StartsWith("Call-ID:") || line.StartsWith("CSeq:"))
                    head += line + "\r\n";
                else if (line.StartsWith("To:"))
                    head += line + (line.Contains("tag=") ? "" : ";tag=peer") + "\r\n";
            }
            return head + lines + "Content-Length: 0\r\n\r\n";
        }

        /// <summary>
        /// The next message that starts with the text (retransmissions of earlier ones are
        /// skipped); 5 s at most for each message.
        /// </summary>
        internal static string Receive(UdpClient udp, out IPEndPoint from, string start, string contains = "")
        {
            from = null;
            udp.Client.ReceiveTimeout = 5000;
            while (true)
            {
                string message = Encoding.UTF8.GetString(udp.Receive(ref from));
                if (message.StartsWith(start) && message.Contains(contains))
                    return message;
            }
        }

        internal static void Send(UdpClient udp, string message, IPEndPoint to)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            udp.Send(bytes, bytes.Length, to);
        }

        /// <summary>
        /// The line of user 1000 (password "secret") registers with the registrar on the port; the
        /// registrar challenges once (with qop=auth when asked) and accepts the digest that it
        /// computes itself. Gives the Authorization header the line sent and its last state.
        /// </summary>
        static Tuple<string, RegState> Register(int port, bool qop)
        {
            var container = new SoftphoneDependencyGraph().CreateDependencyContainer(port + 1, port + 19, "test", "test", AuthenticationScheme.DigestMD5);
            SipTests.UseRealUdp(container, port + 1, port + 19);
            ISoftPhone softphone = new ProtectedSoftPhone(new NewSoftphone(container), container.Resolve<PhoneLineContainer>());
            using (var registrar = new UdpClient(new IPEndPoint(IPAddress.Loopback, port)))
            {
                try
                {
                    var done = new ManualResetEventSlim();
                    var account = new SIPAccount(true, "User", "1000", "1000", "secret", "127.0.0.1", port);
                    IPhoneLine line = softphone.CreatePhoneLine(new PhoneLineConfiguration(account) { LocalAddress = "127.0.0.1" });
                    line.RegistrationStateChanged += (s, e) =>
                    {
                        if (e.State == RegState.RegistrationSucceeded || e.State == RegState.RegistrationError || e.State == RegState.Error)
                            done.Set();
                    };
                    softphone.RegisterPhoneLine(line);

                    IPEndPoint phone;
                    string first = Receive(registrar, out phone, "REGISTER sip:127.0.0.1");
                    Send(registrar, Answer(first, "SIP/2.0 401 Unauthorized",
                        "WWW-Authenticate: Digest realm=\"test\", nonce=\"4b1d\", algorithm=MD5" + (qop ? ", qop=\"auth\"" : "") + "\r\n"), phone);

                    string second = Receive(registrar, out phone, "REGISTER", "Authorization:");
                    string authorization = second.Split("\r\n").Single(l => l.StartsWith("Authorization:"));
                    string uri = Param(authorization, "uri");
                    string ha1 = Md5("1000:test:secret"), ha2 = Md5("REGISTER:" + uri);
                    string expected = qop
                        ? Md5(ha1 + ":4b1d:" + Param(authorization, "nc") + ":" + Param(authorization, "cnonce") + ":auth:" + ha2)
                        : Md5(ha1 + ":4b1d:" + ha2);
                    bool right = Param(authorization, "response") == expected && Param(authorization, "username") == "1000";
                    string contact = second.Split("\r\n").First(l => l.StartsWith("Contact:"));
                    Send(registrar, right ? Answer(second, "SIP/2.0 200 OK", contact + ";expires=60\r\n") : Answer(second, "SIP/2.0 403 Forbidden"), phone);

                    done.Wait(5000);
                    return Tuple.Create(authorization, line.RegState);
                }
                finally
                {
                    softphone.Close();
                }
            }
        }

        [Fact]
        public void LineRegistersWithMd5DigestWithoutQop()
        {
            var result = Register(32300, false);
            Assert.DoesNotContain("qop", result.Item1);
            Assert.Equal(RegState.RegistrationSucceeded, result.Item2);
        }

        [Fact]
        public void LineRegistersWithMd5DigestWithQop()
        {
            var result = Register(32320, true);
            Assert.Contains("qop=auth", result.Item1);
            Assert.Equal(RegState.RegistrationSucceeded, result.Item2);
        }
    }
}
