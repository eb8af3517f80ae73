
namespace Ozeki.VoIP
{
    /// <summary>
    /// Sip message header class.
    /// </summary>
    public class SIPMessageHeader : SIPHeader, IMessageHeader
    {
        /// <summary>
        /// Creates an instance of the Sip message header class.
        /// </summary>
        /// <param name="headerName">Name of the header.</param>
        /// <param name="value">Value of the header.</param>
        public SIPMessageHeader(string headerName, string value)
            : base(headerName, value)
        {
        }
    }
}
