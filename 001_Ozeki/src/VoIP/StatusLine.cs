namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents a SIP StatusLine. A status line consists of the protocol version, a numeric status code and its associated textual phrase, with each element separated by a single SP character. 
    /// </summary>
    public class StatusLine : ISIPMessagePart, ISIPCloneable<StatusLine>
    {
        /// <summary>
        /// Indicates a three-digit integer result code that indicates the outcome of an attempt to understand and satisfy a request.
        /// </summary>
        public int StatusCode { get; private set; }

        /// <summary>
        /// Indicates a reason phrase that give a short textual description of the result code.
        /// </summary>
        public string ReasonPhrase { get; private set; }

        /// <summary>
        /// Initializes a new instance of the StatusLine class with the given status code and reason phrase values.
        /// </summary>
        /// <param name="c">The value of the StatusCode attribute.</param>
        /// <param name="rp">The value of the ReasonPhrase attribute.</param>
        public StatusLine(int c, string rp)
        {
            // The code is not range-checked here; classification helpers treat out-of-range values
            // as no class.
            StatusCode = c;
            ReasonPhrase = rp;
        }

        /// <summary>
        /// Returns the actual value of the status line in the proper format.
        /// </summary>
        /// <returns>The actual value of the status line in the proper format.</returns>
        public string SIPStringPart()
        {
            // For example code 180 with phrase "Ringing" gives "SIP/2.0 180 Ringing" followed by
            // CRLF.
            return "SIP/2.0 " + StatusCode + " " + ReasonPhrase + "\r\n";
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public StatusLine SIPClone()
        {
            // Only an int and a string are copied, so this is a complete copy.
            return new StatusLine(StatusCode, ReasonPhrase);
        }
    }

}
