namespace Ozeki.VoIP
{
    /// <summary>
    /// States of the RFC 3261 client and server transactions (Accepted is the RFC 6026 INVITE state).
    /// </summary>
    public enum TransactionStates
    {
        TRYING,
        CALLING,
        PROCEEDING,
        ACCEPTED,
        COMPLETED,
        CONFIRMED,
        TERMINATED
    }
}
