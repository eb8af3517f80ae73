namespace Ozeki.VoIP
{
    /// <summary>
    /// Receives INVITE requests and the responses to INVITEs of a call.
    /// </summary>
    public interface IInviteReceiver : ISIPReceiver<InviteArgs, InviteResponseArgs>
    {
    }
}
