namespace Ozeki.Network
{
    /// <summary>
    /// SRVProtocol specifes the type of the protocol to be used in the SRV messages..
    /// </summary>
    public enum SRVProtocol
    {
        /// <summary>
        /// The nice name is the protocol label of an SRV query name, e.g. the _udp in _sip._udp.
        /// </summary>
        [OzA_NiceTypeName("_tcp")]
        TCP,
        [OzA_NiceTypeName("_udp")]
        UDP
    }
}
