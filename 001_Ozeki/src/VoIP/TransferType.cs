namespace Ozeki.VoIP
{
    /// <summary>
    /// Kind of a call transfer.
    /// </summary>
    public enum TransferType
    {
        BlindTransfer,
        AttendedTransfer
    }
}
