namespace Ozeki.VoIP
{
    /// <summary>
    /// Event package of a subscription.
    /// </summary>
    public enum SIPEventType
    {
        Unknown,
        Presence,
        Dialog,
        MessageSummary
    }
}
