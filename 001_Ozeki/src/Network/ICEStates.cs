/*
 * Named stages of an ICE agent, from idle through gathering to completed.
 */
namespace Ozeki.Network
{
    internal enum ICEStates
    {
        Idle,
        Gathering,
        Sending,
        FormingCheckList,
        Completed
    }
}
