namespace Ozeki.VoIP
{
    /// <summary>
    /// States of the relay session's state machine.
    /// </summary>
    public enum RelayStates
    {
        Setup,
        InCall,
        PBXReInvite,
        ThirdPartyHoldSetup,
        ThirdPartyHold,
        ThirdPartyUnhold,
        BlindTransferSetup,
        AttendedTransfer,
        Transferring
    }
}
