using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents a SIP RequestLine. A request line consists of a method, an absolute SIP URI and the protocol version.
    /// Example: INVITE sip:user@example.com SIP/2.0
    /// </summary>
    public class RequestLine : ISIPMessagePart, ISIPCloneable<RequestLine>
    {
        /// <summary>
        /// Indicates the method used.
        /// </summary>
        public Method Method { get; private set; }

        /// <summary>
        /// Indicates the address to which the SIP Message is sent.
        /// </summary>
        public AddrSpec Uri { get; private set; }

        /// <summary>
        /// Initializes a new instance of the RequestLine class with the given method and SIP URI values.
        /// </summary>
        /// <param name="m">The method value of the request line.</param>
        /// <param name="uri">The SIP URI value of the request line.</param>
        public RequestLine(Method m, AddrSpec uri)
        {
            // The method and URI are kept as given; SIPClone makes the deep copy.
            this.Method = m;
            this.Uri = uri;
        }

        /// <summary>
        /// Returns the actual value of the request line in the proper format.
        /// </summary>
        /// <returns>The actual value of the request line in the proper format.</returns>
        public string SIPStringPart()
        {
            // For example method INVITE and URI sip:a@b give "INVITE sip:a@b SIP/2.0" followed by
            // CRLF.
            return this.Method.SIPStringPart() + " " + Uri.SIPStringPart() + " SIP/2.0\r\n";
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public RequestLine SIPClone()
        {
            // Both method and URI are cloned, so the copy shares no mutable parts with this line.
            return new RequestLine(this.Method.SIPClone(), Uri.SIPClone());
        }
    }

}
