/*
 * INVITE header values: the source for the inbound mapper and the result of the outbound mapper.
 * The constructor creates the optional and extension header objects so mappers can read and set
 * their members directly.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public class InviteHeaders
    {
        public SIPAddress RequestURI { get; set; }
        public SIPAddress From { get; set; }
        public SIPAddress To { get; set; }
        public SIPAddress Contact { get; set; }
        public int CSeq { get; set; }
        public string CallID { get; set; }
        
        public MediaDescription MediaDescription { get; set; }

        public CallOptionalHeaders OptionalHeaders { get; internal set; }
        public CallExtensionHeaders ExtensionHeaders { get; internal set; }

        public InviteHeaders()
        {
            OptionalHeaders = new CallOptionalHeaders();
            ExtensionHeaders = new CallExtensionHeaders();
        }
    }
}
