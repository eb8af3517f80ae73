/*
 * Bundles the caller and callee relay legs with their relay session, for passing into each relay
 * state's constructor.
 */
namespace Ozeki.VoIP
{
	internal class RelayStateArgs
	{
		public RelayCall RelayCaller { get; private set; }

		public RelayCall RelayCallee { get; private set; }

		public IRelaySession Session { get; private set; }

		public RelayStateArgs(RelayCall relayCaller, RelayCall relayCallee, IRelaySession session)
		{
			RelayCaller = relayCaller;
			RelayCallee = relayCallee;
			Session = session;
		}

	}
}
