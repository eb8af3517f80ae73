/*
 * Bundles the two legs of a relayed call, which side `Call` is, and the invocator that receives
 * state notifications; every call event state's constructor reads from it.
 */
namespace Ozeki.VoIP
{
    internal class CallEventStateArgs
    {
        public ICallEventInvocatorBase InvocatorBase { get; private set; }
        public ISessionCall Call { get; private set; }
        public ISessionCall OtherParty { get; private set; }
        public CallParty CallParty { get; private set; }

        public CallEventStateArgs(ISessionCall call, ISessionCall otherParty, bool isCaller, ICallEventInvocatorBase invocatorBase)
        {
            Call = call;
            // A true isCaller marks the leg as Caller, and false marks it as Callee.
            CallParty = isCaller ? CallParty.Caller : CallParty.Callee;
            OtherParty = otherParty;
            InvocatorBase = invocatorBase;
        }
    }
}
