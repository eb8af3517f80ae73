namespace Ozeki.VoIP
{
    /// <summary>
    /// Reason of a failed registration.
    /// </summary>
    public enum RegError
    {
        NoError,
        RequestFailure,
        RequestTimedOut,
        TransportError,
        ConnectionError,
        IntervalTooBrief,
        InvalidExpires,
        MaxRegAttemptsReached
    }
}
