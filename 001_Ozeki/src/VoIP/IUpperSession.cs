/*
 * Public stateful session that is told about attended and blind transfer requests, re-INVITE
 * requests, redirections and sent messages, and exposes its ID, current Transfer and creation
 * mode.
 */
using Ozeki.Media;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public interface IUpperSession : IStatefulSession
    {
        string SessionID { get; }
        Transfer Transfer { get; }
        SessionCreationMode SessionCreationMode { get; }
        void OnAttendedTransferRequested(ISessionCall transferor, ISessionCall transferee, ISessionCall target, CallParty targetParty);
        void OnBlindTransferRequested(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target);
        /// <summary>
        /// ignoreReInviteFinished stays false unless a caller passes true.
        /// </summary>
        void OnReInviteRequested(CallParty side, ISessionCall sender, InviteArgs args, bool ignoreReInviteFinished = false);
        void OnRedirected(RedirectionInfo redirectionInfo);
        void OnMessageSent(Message message);
    }
}
