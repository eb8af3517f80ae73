namespace Ozeki.VoIP
{
    /// <summary>
    /// Error a transaction reports to its user.
    /// </summary>
    public enum TransactionErrorInfo
    {
        NO_ERROR,
        TIMEOUT,
        TRANSPORT_ERROR
    }
}
