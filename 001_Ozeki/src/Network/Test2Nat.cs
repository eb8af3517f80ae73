/*
 * Discovery step for the TestIINat state, which calls CreateRequest with both flags set. Any
 * outcome other than a timeout concludes FullCone and ends discovery. A timeout leaves the type
 * Unknown and moves on to TestIRound2.
 */
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    internal class Test2Nat : AbstractNatDiscoveryTest
    {
        public Test2Nat(IPEndPoint localEndPoint) : base(localEndPoint)
        {
            CreateRequest(true, true);
        }

        public override NatDiscoveryTestStates State
        {
            get { return NatDiscoveryTestStates.TestIINat; }
        }

        protected override void ProcessResponse(StunContext context)
        {
            // Failed also passes this check, so an error response is read the same way as a
            // success.
            if (context.State != ContextState.TimedOut)
            {
                LogManager.LogWithCode(Logger, NATLogSource.TestStateResponseReceived, State, "Full-cone");
                NatDiscoveryTestResult result = new NatDiscoveryTestResult
                {
                    NatType = NatType.FullCone,
                    NextState = NatDiscoveryTestStates.Finished
                };
                OnTestFinished(result);
            }
            else
            {
                LogManager.LogWithCode(Logger, NATLogSource.TestNIReceived, State);
                NatDiscoveryTestResult result = new NatDiscoveryTestResult
                {
                    NatType = NatType.Unknown,
                    NextState = NatDiscoveryTestStates.TestIRound2
                };
                OnTestFinished(result);
            }
        }
    }
}
