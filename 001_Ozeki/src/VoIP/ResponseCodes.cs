namespace Ozeki.VoIP
{
    /// <summary>
    /// SIP response codes (RFC 3261 21); each value is the status code itself.
    /// </summary>
    public enum ResponseCodes
    {
        Ringing = 180,
        SessionProgress = 183,
        OK = 200,
        MovedTemporarily = 302,
        NotFound = 404,
        TemporarilyUnavailable = 480,
        BusyHere = 486,
        NotAcceptableHere = 488,
        RequestPending = 491,
        ServerInternalError = 500
    }
}
