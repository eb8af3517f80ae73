/*
 * Internal contract for running session tasks: try one, run the next, or reset.
 */
namespace Ozeki.VoIP
{
    internal interface ISessionTaskScheduler
    {
        bool TryExecute(AbstractSessionTask task);
        void Reset();
        void ExecuteNextTask();
    }
}
