namespace Ozeki.VoIP
{
    /// <summary>
    /// Receives MESSAGE requests and the responses to MESSAGEs.
    /// </summary>
    public interface IInstantMessageReceiver : ISIPReceiver<SIPInstantMessageRequestArgs, SIPInstantMessageResult>
    {
    }
}
