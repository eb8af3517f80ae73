namespace Ozeki.VoIP
{
    /// <summary>
    /// Progress of a call transfer, as reported by the NOTIFY sipfrag status codes (TransferStateEx.FromStatusCode).
    /// </summary>
    public enum TransferState
    {
        Trying,
        Accepted,
        Completed,
        Busy,
        NotFound,
        Rejected,
        Failed
    }
}
