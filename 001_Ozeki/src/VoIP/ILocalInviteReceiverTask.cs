/*
 * Receives INVITE traffic, including the start of an incoming call and its initial INVITE.
 */
namespace Ozeki.VoIP
{
    public interface ILocalInviteReceiverTask : IInviteReceiver, ISIPReceiver<InviteArgs, InviteResponseArgs>
    {
        void OnBeginIncomingCall(UserSIPInfo otherPartySIPInfo);
        void OnInitialInviteReceived(InviteArgs args);
    }
}
