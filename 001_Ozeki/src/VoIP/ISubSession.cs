/*
 * Internal contract for one sub-session of a call. It inherits media connection and state
 * handling, and it reports its transfer, redirection, type and both parties' media info. It takes
 * commands for lifecycle, hold, accepting or rejecting transfers, re-INVITEs, and third-party
 * redirection or transfer. Event wiring is exposed separately through SubscribeToEvents and
 * UnsubscribeFromEvents.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal interface ISubSession : ISessionMediaConnector, IStatefulSession
    {
        Transfer Transfer { get; }
        RedirectionInfo RedirectionInfo { get; }
        SubSessionType SessionType { get; }
        CallMediaInfo CallerMediaInfo { get; }
        CallMediaInfo CalleeMediaInfo { get; }

        void Start();
        void Close();
        void CloseWithHangUp();
        void AcceptTransfer();
        void NotifyTransferState(TransferState transferState);
        void RejectTransfer();
        void ForceTransfer(Transfer transfer);
        bool Hold();
        bool Unhold();
        void SendReInvite(CallParty side, ISessionCall sender, InviteArgs args);
        /// <summary>
        /// With no argument, startWith is CallParty.Caller.
        /// </summary>
        void SendPBXReInvite(CallParty startWith = CallParty.Caller);
        void ThirdPartyRedirection(RedirectionInfo redirectionEventArgs);
        void ThirdPartyAttendedTransfer(ISessionCall transferor, ISessionCall transferee, ISessionCall target, CallParty targetParty);
        void ThirdPartyBlindTransfer(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target);
        /// <summary>
        /// Omitted status details become 0 and null.
        /// </summary>
        void SetSubSessionState(SessionState sessionState, int statusCode = 0, string reasonPhrase = null);
        void SubscribeToEvents();
        void UnsubscribeFromEvents();
    }
}
