namespace Ozeki.VoIP
{
    /// <summary>
    /// Receives INFO requests and the responses to INFOs of a call.
    /// </summary>
    public interface IInfoReceiver : ISIPReceiver<InfoRequestArgs, SIPInfoResponse>
    {
    }
}
