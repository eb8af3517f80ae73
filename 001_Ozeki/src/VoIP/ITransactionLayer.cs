namespace Ozeki.VoIP
{
    /// <summary>
    /// The transaction layer of the SIP stack, between the transport and the dialog layers.
    /// </summary>
    public interface ITransactionLayer : ISIPProtocolLayer
    {
    }
}
