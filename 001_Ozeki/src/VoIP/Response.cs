using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A response message: a status line followed by the common header section and body.
    /// </summary>
    public class Response : SIPMessage
    {
        /// <summary>
        /// Responses will never change; so cache it!
        /// </summary>
        public string EncodedRespMessage = null;

        /// <summary>
        /// Gets and sets the Status Line of a <see cref="Ozeki.VoIP.Response"/>.
        /// </summary>
        /// <value>The status line of a SIP Message.</value>
        public StatusLine StatusLine { get; private set; }

        /// <summary>
        /// Initializes a new instance of the Response class with a status line and a body.
        /// </summary>
        /// <param name="sl">The value of the StatusLine attribute.</param>
        /// <param name="body">The value of the Body attribute.</param>
        public Response(StatusLine sl, string body=null)
            : base(new List<Header>(), body)
        {
            this.StatusLine = sl;
        }

        /// <summary>
        /// Initializes a new instance of the Response class with a status line, a list of headers and a body.
        /// </summary>
        /// <param name="sl">The value of the StatusLine attribute.</param>
        /// <param name="hs">The list of Headers attribute.</param>
        /// <param name="body">The value of the Body attribute.</param>
        public Response(StatusLine sl, List<Header> hs, string body=null)
            : base(hs, body)
        {
            this.StatusLine = sl;
        }

        /// <summary>
        /// Returns a string which is interchangeable with a SIP response (converts the response object of the API to the string representation that is processed between two SIP endpoints based on the specification) 
        /// </summary>
        /// <returns>The response object of the API in the string format the endpoint sends  to the peer or the string format the peer receives from the remote endpiont.</returns>
        public override string SIPStringPart()
        {
            // The first encoding is cached; changes made afterwards do not show in the returned
            // text.
            if (this.EncodedRespMessage != null)
            {
                return this.EncodedRespMessage;
            }
            
            // The status line already ends in CRLF, so headers start on the next line.
            this.EncodedRespMessage = this.StatusLine.SIPStringPart()
                                                + base.SIPStringPart();
            return this.EncodedRespMessage;
        }
    }
}
