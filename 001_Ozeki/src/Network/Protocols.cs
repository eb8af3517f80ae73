/*
 * IP header protocol numbers, for example 6 for TCP and 17 for UDP.
 */
namespace Ozeki.Network
{
    internal enum Protocols
    {
        //IP Protocols http://www.iana.org/assignments/protocol-numbers

        ICMP = 1,
        IPv4 = 4,
        TCP = 6,
        UDP = 17,
        IPv6 = 41,
        IPv6_ICMP = 58
    }
}
