namespace Ozeki.VoIP
{
    /// <summary>
    /// RTCP packet types by their PT value (RFC 3550 12.1).
    /// </summary>
    internal enum RTCPPacketType
    {
        SR = 200,
        RR = 201,
        SDES = 202,
        BYE = 203,
    }
}
