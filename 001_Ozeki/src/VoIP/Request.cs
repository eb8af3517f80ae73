using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A request message: a request line followed by the common header section and body.
    /// </summary>
    public class Request : SIPMessage
    {
        /// <summary>
        /// Requests will never change (probably); so cache it!
        /// </summary>
        public string EncodedReqMessage = null;

        /// <summary>
        /// Represents the RequestLine of a <see cref="Ozeki.VoIP.Request"/>. This attribute is read-only.
        /// </summary>
        public RequestLine RequestLine { get; private set; }

        /// <summary>
        /// Represents the Max-Forwards header attribute of a <see cref="Ozeki.VoIP.Request"/>. This attribute is read-only.
        /// </summary>
        public Header MaxForwards { get; private set; }
        
        /// <summary>
        /// Initializes a new instance of the Request class with a RequestLine and a body.
        /// </summary>
        /// <param name="rl">RequestLine of the request to be constructed.</param>
        /// <param name="body">Body of the request to be constructed.</param>
        public Request(RequestLine rl, string body=null) 
            : base(new List<Header>(), body)
        {
            this.RequestLine = rl;
        }

        /// <summary>
        /// Initializes a new instance of the Request class with a RequestLine, a list of headers and a body.
        /// </summary>
        /// <param name="rl">RequestLine of the request to be constructed.</param>
        /// <param name="hs">List of headers for the request to be constructed.</param>
        /// <param name="body">Body of the request to be constructed.</param>
        public Request(RequestLine rl, List<Header> hs, string body=null)
            : base(hs, body)
        {
            this.RequestLine = rl;
        }

        /// <summary>
        /// This method constructs a request and returns it in the appropriate string format. Thus it represents the whole content of the current <see cref="Ozeki.VoIP.Request"/>. This method typically emplyed at the SIP parser.
        /// </summary>
        /// <returns>String value that represents the whole content of the current <see cref="Ozeki.VoIP.Request"/> in the appropriate string format.</returns>
        public override string SIPStringPart()
        {
            // Once encoded, the text is returned from the cache; later header or body changes are
            // not reflected in it.
            if (this.EncodedReqMessage != null)
            {
                return this.EncodedReqMessage;
            }
            // The request line ends in CRLF, so the header section follows directly.
            this.EncodedReqMessage = RequestLine.SIPStringPart() +
                        base.SIPStringPart();

            return this.EncodedReqMessage;
        }
        
        /// <summary>
        /// Adds a header to a <see cref="Ozeki.VoIP.Request"/>. Typically employed at the parser when constructing a request.
        /// </summary>
        /// <param name="header">Header to be added to the specific request.</param>
        /// <returns>A <see cref="Ozeki.VoIP.SIPMessage"/> that has the specified header.</returns>
        public override SIPMessage AddHeader(Header header)
        {
            // After CloseConstruction the header is silently dropped and the message returned
            // unchanged.
            if (!this.ConstructionOpened)
                return this;

            // A second Max-Forwards throws; the header is only stored in the list once the check
            // passes.
            if (header.HeaderType == HeaderType.MaxForwards)
            {
                if (this.MaxForwards == null)
                    this.MaxForwards = header;
                else
                    throw new SIPMessageException("Max-Forwards header is already definied.");
            }
            
            return base.AddHeader(header);
        }
    }
}
