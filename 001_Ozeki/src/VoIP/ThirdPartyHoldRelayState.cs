/*
 * Relay state for a call held by a third party: Start sends nothing, and both handlers only apply
 * the inherited hang-up and abort handling.
 */
namespace Ozeki.VoIP
{
	internal class ThirdPartyHoldRelayState : AbstractThirdPartyHoldRelayState
	{
		public override RelayStates State { get { return RelayStates.ThirdPartyHold; } }

		public ThirdPartyHoldRelayState(RelayStateArgs stateArgs) : base(stateArgs)
		{
		}

		public override void Start() { }

		public override void Caller_SessionStateChanged(SessionStateChangeEventArgs e)
		{
			base.Caller_SessionStateChanged(e);
		}

		public override void Callee_SessionStateChanged(SessionStateChangeEventArgs e)
		{
			base.Callee_SessionStateChanged(e);
		}

	}
}
