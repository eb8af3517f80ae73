/*
 * Queues call request tasks, starts the next one when asked, and can be closed.
 */
namespace Ozeki.VoIP
{
    public interface ICallRequestScheduler
    {
        void EnqueueRequest(ICallRequestTask request);

        bool TryStartNextRequest();
        void Close();
    }
}
