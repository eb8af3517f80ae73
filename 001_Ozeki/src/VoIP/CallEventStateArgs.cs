/*
 * Carries the pair of calls a single event state works on: its own leg, the opposite leg, which
 * side it is, and the invocator that receives its callbacks.
 */
namespace Ozeki.VoIP;

internal class CallEventStateArgs
{
    public ICallEventInvocatorBase InvocatorBase { get; private set; }
    public ISessionCall Call { get; private set; }
    public ISessionCall OtherParty { get; private set; }
    public CallParty CallParty { get; private set; }

    public CallEventStateArgs(ISessionCall call, ISessionCall otherParty, bool isCaller, ICallEventInvocatorBase invocatorBase)
    {
        Call = call;
        // The boolean is turned into a CallParty here, so states compare against the enum and not
        // a flag.
        CallParty = isCaller ? CallParty.Caller : CallParty.Callee;
        OtherParty = otherParty;
        InvocatorBase = invocatorBase;
    }
}
