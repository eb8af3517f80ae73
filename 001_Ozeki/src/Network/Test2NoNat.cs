/*
 * Discovery step for the TestIINoNat state, which calls CreateRequest with both flags set. A reply
 * of any kind ends discovery as OpenInternet, and a timeout ends it as SymmetricFirewall. Both
 * results set NextState to Finished.
 */
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    internal class Test2NoNat : AbstractNatDiscoveryTest
    {
        public Test2NoNat(IPEndPoint localEndPoint) : base(localEndPoint)
        {
            CreateRequest(true, true);
        }

        public override NatDiscoveryTestStates State
        {
            get { return NatDiscoveryTestStates.TestIINoNat; }
        }

        protected override void ProcessResponse(StunContext context)
        {
            // Only TimedOut counts as no answer, so a Failed context with an error response still
            // reports OpenInternet.
            if (context.State != ContextState.TimedOut)
            {
                LogManager.LogWithCode(Logger, NATLogSource.TestStateResponseReceived, State, "Open internet");
                NatDiscoveryTestResult result = new NatDiscoveryTestResult
                {
                    NatType = NatType.OpenInternet,
                    NextState = NatDiscoveryTestStates.Finished
                };
                OnTestFinished(result);
            }
            else
            {
                LogManager.LogWithCode(Logger, NATLogSource.StateTimedOut, State, "Symmetric firewall");
                NatDiscoveryTestResult result = new NatDiscoveryTestResult
                {
                    NatType = NatType.SymmetricFirewall,
                    NextState = NatDiscoveryTestStates.Finished
                };
                OnTestFinished(result);
            }
        }
    }
}
