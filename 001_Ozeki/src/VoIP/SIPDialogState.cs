namespace Ozeki.VoIP
{
    /// <summary>
    /// Dialog states of RFC 3261 12.
    /// </summary>
    public enum SIPDialogState
    {
        EARLY,
        CONFIRMED,
        TERMINATED
    }
}
