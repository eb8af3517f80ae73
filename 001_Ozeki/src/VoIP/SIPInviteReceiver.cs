/*
 * Generic receiver pairing a request type and a response type, specialized for INVITE with a
 * callback that also flags re-INVITEs.
 */
namespace Ozeki.VoIP
{
    public interface ISIPInviteReceiver : IInviteReceiver, ISIPReceiver<InviteArgs, InviteResponseArgs>
    {
        void OnInviteReceived(InviteHeaders args, bool reInvite);
    }

    public interface ISIPReceiver<Req, Resp>
    {
        void OnRequestReceived(Req args);
        void OnResponseReceived(Resp args);
    }
}
