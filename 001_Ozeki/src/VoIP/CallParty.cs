/*
 * Selects the caller, the callee, or both parties of a call.
 */
namespace Ozeki.VoIP
{
    public enum CallParty
    {
        Caller,
        Callee,
        All
    }
}
