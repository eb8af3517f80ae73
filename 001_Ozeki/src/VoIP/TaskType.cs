namespace Ozeki.VoIP
{
    /// <summary>
    /// Kind of a scheduled session task.
    /// </summary>
    public enum TaskType
    {
        ReInvite,
        PBXReInvite,
        ThirdPartyHold,
        ThirdPartyUnhold,
        BlindTransfer,
        AttendedTransfer,
        ForceTransfer
    }
}
