namespace Ozeki.VoIP
{
    /// <summary>
    /// Protocol of a Reason header (RFC 3326).
    /// </summary>
    public enum ReasonProtocolType
    {
        SIP,
        Q850,
        Token
    }
}
