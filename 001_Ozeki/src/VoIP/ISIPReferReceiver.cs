namespace Ozeki.VoIP
{
    /// <summary>
    /// Receives REFER requests and the responses to REFERs of a call.
    /// </summary>
    public interface ISIPReferReceiver : ISIPReceiver<ReferRequestArgs, ReferResponseArgs>
    {
    }
}
