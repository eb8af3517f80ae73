namespace Ozeki.VoIP
{
    /// <summary>
    /// Receives BYE requests and the responses to BYEs of a call.
    /// </summary>
    public interface IByeReceiver : ISIPReceiver<ByeRequestArgs, ByeResponseArgs>
    {
    }
}
