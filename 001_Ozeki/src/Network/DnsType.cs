namespace Ozeki.Network
{
    /// <summary>
    /// DnsType enumerates the valid Resource Records Types supported by the DnsMessage class.
    /// </summary>
    public enum DnsType
    {
        /// <summary>
        /// ANAME holds code 1, the DNS code for the IPv4 host address record. None (0) is no record
        /// type.
        /// </summary>
        None    = 0,
        ANAME   = 1,
        NS      = 2,
        SOA     = 6,
        MX      = 15,
        SRV     = 33,
    }
}
