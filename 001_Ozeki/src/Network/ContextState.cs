/*
 * Context states: idle, pending, and the succeeded, failed and timed-out outcomes.
 */
namespace Ozeki.Network
{
    internal enum ContextState
    {
        Idle,
        Pending,
        Succeeded,
        Failed,
        TimedOut
    }
}
