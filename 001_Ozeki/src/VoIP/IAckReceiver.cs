/*
 * Receives notice of an arriving ACK through OnAckReceived.
 */
namespace Ozeki.VoIP
{
    public interface IAckReceiver
    {
        void OnAckReceived(AckArgs args);
    }
}
