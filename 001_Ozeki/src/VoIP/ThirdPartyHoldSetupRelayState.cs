/*
 * Puts both legs of a relayed call on hold. The session state captured at construction picks which
 * leg is held first, and the session is set to OnHold once a leg reports the hold or the inactive
 * state.
 */
namespace Ozeki.VoIP
{
	internal class ThirdPartyHoldSetupRelayState : AbstractThirdPartyHoldRelayState
	{
		SessionState _sessionStateWhenHold;

		public override RelayStates State { get { return RelayStates.ThirdPartyHoldSetup; } }

		public ThirdPartyHoldSetupRelayState(RelayStateArgs stateArgs) : base(stateArgs)
		{
			// Captured in the constructor so Start acts on the state from before any hold began.
			_sessionStateWhenHold = Session.SessionState;
		}

		public override void Start()
		{
			if (_sessionStateWhenHold == SessionState.InCall)
			{
				RelayCaller.Hold();
			}
			else if (_sessionStateWhenHold == SessionState.CalleeOnHold)
			{
				RelayCaller.Hold();
			}
			else if (_sessionStateWhenHold == SessionState.CallerOnHold)
			{
				RelayCallee.Hold();
			}
		}

		public override void Caller_SessionStateChanged(SessionStateChangeEventArgs e)
		{
			// Once the caller leg is held, the hold is passed on to the callee leg.
			if (e.SessionState == SessionState.CallerOnHold)
			{
				RelayCallee.Hold();
			}
			else if (e.SessionState == SessionState.OnHoldInactive)
			{
				Session.SetSessionState(SessionState.OnHold);
			}
		}

		public override void Callee_SessionStateChanged(SessionStateChangeEventArgs e)
		{
      if (e.SessionState == SessionState.CalleeOnHold)
			{
				Session.SetSessionState(SessionState.OnHold);
			}
			else if (e.SessionState == SessionState.OnHoldInactive)
			{
				Session.SetSessionState(SessionState.OnHold);
			}
		}
	}
}
