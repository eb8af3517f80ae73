namespace Ozeki.Network
{
    /// <summary>
    /// SRVService specifies the type of the target service to be used in the SRV messages.
    /// </summary>
    public enum SRVService
    {
        /// <summary>
        /// This label comes before the protocol label, giving names like _sip._tcp followed by the
        /// domain.
        /// </summary>
        [OzA_NiceTypeName("_sip")]
        Sip
    }
}
