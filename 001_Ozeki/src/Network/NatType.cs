namespace Ozeki.Network
{
    /// <summary>
    /// Defined in RFC 3489
    /// </summary>
    public enum NatType
    {
        Unknown,
        /// <summary>
        /// UDP is blocked
        /// </summary>
        UdpBlocked,
        SymmetricFirewall,
        OpenInternet,
        /// <summary>
        /// From here on the members carry explicit numbers. Those above are implicitly 0 to 3, so
        /// inserting one shifts them.
        /// </summary>
        FullCone            = 4,
        SymmetricNAT        = 5,

        #region Unimplemented

        /// <summary>
        /// An external client can send a packet to dest NAT's external IP
        /// </summary>
        RestrictedCone      = 6,

        /// <summary>
        /// An external client can send a packet to dest NAT's external IP using
        /// only port the internal client has contacted from
        /// </summary>
        PortRestrictedCone  = 7
        #endregion
    }
}
