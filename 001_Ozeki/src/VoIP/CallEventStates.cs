/*
 * Internal call event phases covering setup, in-call, transfer roles, third-party hold, and PBX
 * re-INVITE.
 */
namespace Ozeki.VoIP
{
    internal enum CallEventStates
    {
        Initial,
        Setup,
        InCall,
        Transferor,
        Transferee,
        TransfereeSetup,
        TransferTargetSetup,

        ThirdPartyHold,
        ThirdPartyUnhold,
        PBXReInvite
    }
}
