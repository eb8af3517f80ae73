namespace Ozeki.VoIP
{
    /// <summary>
    /// Side of a SIP transaction.
    /// </summary>
    public enum TransactionType
    {
        ClientTransaction,
        ServerTransaction
    }
}
