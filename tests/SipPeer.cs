using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Encoding = System.Text.Encoding;
using Ozeki.VoIP;

namespace Tests
{
    /// <summary>
    /// A small SIP phone for the PBX tests: extension user on a UDP port of 127.0.0.1 that sends
    /// requests to the PBX (answering its digest challenge) and reads what the PBX sends.
    /// </summary>
    internal sealed class SipPeer : IDisposable
    {
        readonly UdpClient _udp;
        readonly int _pbxPort;
        readonly List<string> _kept = new List<string>();
        readonly string _user;
        int _cseq;

        public readonly int Port;

        /// <summary>
        /// Where the last message read came from.
        /// </summary>
        public IPEndPoint From { get; private set; }

        public SipPeer(int pbxPort, string user, int port)
        {
            _pbxPort = pbxPort;
            _user = user;
            Port = port;
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        }

        /// <summary>
        /// An SDP offer of PCMU audio on the port of 127.0.0.1.
        /// </summary>
        public static string Sdp(int mediaPort)
        {
            return "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio " + mediaPort +
                   " RTP/AVP 0\r\na=rtpmap:0 PCMU/8000\r\na=sendrecv\r\n";
        }

        /// <summary>
        /// Sends the request to the number at the PBX; a 401/407 is answered once with the digest of
        /// the password, and a final answer to an INVITE other than 2xx is acknowledged. Gives the
        /// first final answer (null after 5 s).
        /// </summary>
        public string Request(string method, string number, string headers, string body, string password)
        {
            string uri = "sip:" + number + "@127.0.0.1:" + _pbxPort;
            string callId = Guid.NewGuid().ToString("N");
            string answer = Send(Build(method, uri, callId, headers, body, null));
            if (answer != null && (answer.StartsWith("SIP/2.0 401") || answer.StartsWith("SIP/2.0 407")))
            {
                if (method == "INVITE")
                    Write(Ack(uri, answer));
                var response = (Response)new SIP3261ParserEx().Parse(answer);
                Credentials credentials = new DigestMD5WithoutQopScheme().ComputeCredentials(
                    response.GetHeader<WWWAuthenticate>().Challenge, method, uri, _user, password, null);
                answer = Send(Build(method, uri, callId, headers, body, "Authorization: " + credentials.SIPStringPart() + "\r\n"));
            }
            if (answer != null && method == "INVITE" && !answer.StartsWith("SIP/2.0 2"))
                Write(Ack(uri, answer));
            return answer;
        }

        string Build(string method, string uri, string callId, string headers, string body, string authorization)
        {
            _cseq++;
            return method + " " + uri + " SIP/2.0\r\n" +
                   "Via: SIP/2.0/UDP 127.0.0.1:" + Port + ";branch=z9hG4bKpeer" + callId + _cseq + ";rport\r\n" +
                   "Max-Forwards: 70\r\n" +
                   "To: <" + uri + ">\r\n" +
                   "From: <sip:" + _user + "@127.0.0.1:" + _pbxPort + ">;tag=peer" + _user + "\r\n" +
                   "Call-ID: " + callId + "\r\n" +
                   "CSeq: " + _cseq + " " + method + "\r\n" +
                   "Contact: <sip:" + _user + "@127.0.0.1:" + Port + ">\r\n" +
                   headers + (authorization ?? "") +
                   "Content-Length: " + Encoding.UTF8.GetByteCount(body ?? "") + "\r\n\r\n" + body;
        }

        /// <summary>
        /// The ACK of a non-2xx answer to an INVITE (same branch and CSeq number).
        /// </summary>
        static string Ack(string uri, string answer)
        {
            var response = (Response)new SIP3261ParserEx().Parse(answer);
            string via = Line(answer, "Via:");
            return "ACK " + uri + " SIP/2.0\r\n" + via + "\r\nMax-Forwards: 70\r\n" + Line(answer, "To:") + "\r\n" +
                   Line(answer, "From:") + "\r\nCall-ID: " + response.CallID.Value + "\r\nCSeq: " +
                   response.CSeq.Value + " ACK\r\nContent-Length: 0\r\n\r\n";
        }

        /// <summary>
        /// Answers the request (read last, from From) with the status code, giving the To a tag
        /// and adding the headers and the body.
        /// </summary>
        public void Reply(string request, int code, string headers = "", string body = "")
        {
            string to = Line(request, "To:");
            if (!to.Contains(";tag="))
                to += ";tag=peer" + Port;
            string response = "SIP/2.0 " + code + " " + (code == 200 ? "OK" : "Busy Here") + "\r\n";
            foreach (string line in request.Split("\r\n"))
                if (line.StartsWith("Via:", StringComparison.OrdinalIgnoreCase))
                    response += line + "\r\n";
            response += Line(request, "From:") + "\r\n" + to + "\r\n" + Line(request, "Call-ID:") + "\r\n" +
                        Line(request, "CSeq:") + "\r\nContact: <sip:peer@127.0.0.1:" + Port + ">\r\n" + headers +
                        "Content-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body;
            byte[] bytes = Encoding.UTF8.GetBytes(response);
            _udp.Send(bytes, bytes.Length, From);
        }

        static string Line(string message, string name)
        {
            foreach (string line in message.Split("\r\n"))
                if (line.StartsWith(name, StringComparison.OrdinalIgnoreCase))
                    return line;
            return null;
        }

        void Write(string message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            _udp.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, _pbxPort));
        }

        /// <summary>
        /// Sends the message and gives the first final answer to it (1xx are skipped).
        /// </summary>
        string Send(string message)
        {
            Write(message);
            return Receive(m => m.StartsWith("SIP/2.0 ") && !m.StartsWith("SIP/2.0 1"));
        }

        /// <summary>
        /// The first message from the PBX that matches, within 5 s (null when none); messages that
        /// do not match are kept for later calls.
        /// </summary>
        public string Receive(Func<string, bool> match)
        {
            string kept = _kept.Find(m => match(m));
            if (kept != null)
            {
                _kept.Remove(kept);
                return kept;
            }
            DateTime end = DateTime.Now.AddSeconds(5);
            while (DateTime.Now < end)
            {
                _udp.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds);
                try
                {
                    IPEndPoint from = null;
                    string message = Encoding.UTF8.GetString(_udp.Receive(ref from));
                    From = from;
                    if (match(message))
                        return message;
                    _kept.Add(message);
                }
                catch (SocketException)
                {
                    return null;
                }
            }
            return null;
        }

        public void Dispose()
        {
            _udp.Dispose();
        }
    }
}
