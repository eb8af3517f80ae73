namespace Ozeki.Network
{
    /// <summary>
    /// DnsClass specifies the class of the data in the Resource Record.
    /// </summary>
    public enum DnsClass
    {
        /// <summary>
        /// None (0) is not a DNS class. The others are DNS class codes, with IN as 1.
        /// </summary>
        None    = 0,
        IN      = 1,
        CS      = 2,
        CH      = 3,
        HS      = 4,
    }
}
