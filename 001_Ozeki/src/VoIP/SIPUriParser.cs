/*
 * Parses a URI into a SIPAddress by way of AddrSpec, and returns null when the AddrSpec parse
 * returns null.
 */
namespace Ozeki.VoIP
{
    public static class SIPUriParser
    {
        public static SIPAddress Parse(string uri, string defaultAddress)
        {
            var addr = AddrSpecEx.ToAddrSpec(uri, defaultAddress);
            if (addr == null) return null;
            return addr.ToSIPAddress();
        }
    }
}
