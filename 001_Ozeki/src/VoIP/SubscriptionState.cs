namespace Ozeki.VoIP
{
    /// <summary>
    /// State of a SUBSCRIBE/NOTIFY subscription.
    /// </summary>
    public enum SubscriptionState
    {
        Neutral,
        Initialized,
        Pending,
        Active,
        Terminated,
        Expired,
        BadEvent
    }
}
