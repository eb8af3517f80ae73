/*
 * Discovery step for the TestIII state, which calls CreateRequest with (false, true). A reply
 * classifies the NAT as RestrictedCone and a timeout as PortRestrictedCone, and both results
 * finish discovery.
 */
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    internal class Test3 : AbstractNatDiscoveryTest
    {
        public Test3(IPEndPoint localEndPoint) : base(localEndPoint)
        {
            CreateRequest(false, true);
        }

        public override NatDiscoveryTestStates State
        {
            get { return NatDiscoveryTestStates.TestIII; }
        }

        protected override void ProcessResponse(StunContext context)
        {
            // Any state except TimedOut, including Failed, is taken as a reply.
            if (context.State != ContextState.TimedOut)
            {
                LogManager.LogWithCode(Logger, NATLogSource.TestStateResponseReceived, State, "RestrictedCone");
                var result = new NatDiscoveryTestResult() {NatType = NatType.RestrictedCone, NextState = NatDiscoveryTestStates.Finished};
                OnTestFinished(result);
            }
            else
            {
                LogManager.LogWithCode(Logger, NATLogSource.StateTimedOut, State, "PortRestrictedCone");
                var result = new NatDiscoveryTestResult() { NatType = NatType.PortRestrictedCone, NextState = NatDiscoveryTestStates.Finished};
                OnTestFinished(result);
            }
        }
    }
}
