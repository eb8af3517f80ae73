namespace Ozeki.VoIP
{
    /// <summary>
    /// Error of an out-of-dialog request, taken from its response code (SIPRequestErrorEx).
    /// </summary>
    public enum SIPRequestError
    {
        NoError,
        RequestFailure,
        Forbidden,
        MethodNotAllowed,
        UnsupportedMediaType,
        TimedOut
    }
}
