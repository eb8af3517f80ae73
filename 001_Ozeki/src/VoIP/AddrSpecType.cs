/*
 * Kinds of address specification: a sip URI, a sips URI, or an absolute URI.
 */
namespace Ozeki.VoIP
{
    public enum AddrSpecType
    {
        Sip,
        Sips,
        AbsoluteUri
    }
}
