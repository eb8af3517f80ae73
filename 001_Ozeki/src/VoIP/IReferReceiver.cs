namespace Ozeki.VoIP
{
    /// <summary>
    /// Receives REFER requests, and the transfer responses that follow them (NOTIFY sipfrag).
    /// </summary>
    public interface IReferReceiver : ISIPReceiver<ReferRequestArgs, TransferResponseArgs>
    {
    }
}
