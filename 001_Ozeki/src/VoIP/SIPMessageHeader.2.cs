/*
 * SIPHeader that also implements IMessageHeader, so SIP name/value headers can be added to
 * messages.
 */
namespace Ozeki.VoIP
{
    /// <summary>
    /// SIP message header.
    /// </summary>
    public class SIPMessageHeader : SIPHeader, IMessageHeader
    {
        public SIPMessageHeader(string headerName, string value)
            : base(headerName, value)
        {
        }
    }
}
