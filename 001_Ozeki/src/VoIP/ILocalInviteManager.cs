/*
 * Drives INVITE-related actions for a local call: starting with or without a local offer,
 * answering normally or with early media, generic responses, rejecting, redirecting, hold and
 * unhold, changing media types, re-INVITEs and closing. CreateHold and CreateUnhold return
 * schedulable request tasks instead of acting at once.
 */
namespace Ozeki.VoIP
{
    using System.Collections.Generic;
    using Ozeki.Media;

    public interface ILocalInviteManager
    {
        bool Start(bool localOffer);
        bool Answer(List<MediaType> acceptedChannels);
        bool AnswerWithEarlyMedia(List<MediaType> acceptedChannels);
        bool SendGenericResponse(ResponseCodes responseCode, string reasonPhrase = null);
        bool Reject(ResponseCodes responseCodes, string reason);
        bool Redirect(string target);
        void RemoteRedirect(SIPAddress address);

        void Hold();
        void Unhold();
        void ToggleHold();
        void ModifyCallType(IEnumerable<MediaType> mediaTypes);
        void SendReInvite();
        void Close();

        IInviteManager Session { get; }

        ICallRequestTask CreateHold();
        ICallRequestTask CreateUnhold();
    }
}
