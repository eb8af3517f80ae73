namespace Ozeki.VoIP
{
    /// <summary>
    /// Receives CANCEL requests and the responses to CANCELs of a call.
    /// </summary>
    public interface ICancelReceiver : ISIPReceiver<CancelRequestArgs, CancelResponseArgs>
    {
    }
}
