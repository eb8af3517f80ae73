/*
 * Flattens a parsed request into a summary of its routing and identity fields that outside code
 * can read but not set.
 */
using System;
using System.Linq;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki.VoIP
{
    public class SIPRequestInfo
    {
        public ViaInfo Via { get; internal set; }
        public string Method { get; internal set; }

        /// <summary>The callee.</summary>
        public SIPAddress RequestURI { get; internal set; }

        /// <summary>The caller.</summary>
        public SIPAddress From { get; internal set; }

        /// <summary>The callee, but also can be changed by the caller.</summary>
        public SIPAddress To { get; internal set; }

        /// <summary>The first contact address of the request.</summary>
        public SIPAddress Contact { get; internal set; }
        public string UserAgent { get; internal set; }

        public TransportInfo TransportInfo { get; internal set; }
    }

    public static class ExSIPRequestInfo
    {
        /// <summary>
        /// Fills every field from the parsed request. Via comes from the topmost Via header;
        /// addresses come from the request line and the From and To headers. Contact is the first
        /// contact address or null, and the user agent comes from User-Agent or Server. From and To
        /// must be present, since their conversion is called directly.
        /// </summary>
        public static SIPRequestInfo FromRequest(Request req)
        {
            return new SIPRequestInfo {
                Via = ExViaInfo.FromViaHeader(req.GetFirstVia()),
                Method = req.RequestLine.Method.Token,
                RequestURI = req.RequestLine.Uri.ToSIPAddress(),
                From = req.From.ToSIPAddress(),
                To = req.To.ToSIPAddress(),
                Contact = SIPMessageEx.GetContacts(req).FirstOrDefault(),
                UserAgent = SIPMessageEx.GetUserAgent(req),
                TransportInfo = req.TransportInfo
            };
        }
    }
}
