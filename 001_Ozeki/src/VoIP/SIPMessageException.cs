using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents SIP error that occurs during issuing SIP requests.
    /// </summary>
    internal class SIPMessageException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the SIPMessageException class with a given error message. 
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public SIPMessageException(string message) : base(message) { }
    }
}
