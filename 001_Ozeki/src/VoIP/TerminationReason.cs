namespace Ozeki.VoIP
{
    /// <summary>
    /// Reason of a subscription's termination (the reason parameter of Subscription-State).
    /// </summary>
    public enum TerminationReason
    {
        Deactivated,
        Probation,
        Rejected,
        Timeout,
        GiveUp,
        NoResource
    }
}
