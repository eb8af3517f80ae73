namespace Ozeki.VoIP
{
    /// <summary>
    /// Kind of a redirection; each value is its 3xx SIP status code, so a response code can be
    /// cast to it.
    /// </summary>
    public enum RedirectionType
    {
        MovedTemporarily = 302
    }
}
