namespace Ozeki.VoIP
{
    /// <summary>
    /// Why a session was created. Transfer modes follow Normal (CallSession.IsTransferredSession).
    /// </summary>
    public enum SessionCreationMode
    {
        Normal,
        BlindTransfer,
        AttendedTransfer
    }
}
