namespace Ozeki.VoIP
{
    /// <summary>
    /// Kind of a Subscription-State header parameter.
    /// </summary>
    public enum SubExpParamType
    {
        Expires,
        Reason,
        RetryAfter
    }
}
