/*
 * Hang-up and abort handling shared by third-party hold relay states, with the caller and callee
 * handlers written as mirror images of each other.
 */
namespace Ozeki.VoIP
{
	internal abstract class AbstractThirdPartyHoldRelayState : AbstractRelayState
	{
		protected AbstractThirdPartyHoldRelayState(RelayStateArgs stateArgs)
			: base(stateArgs)
		{
		}

		public override void Caller_SessionStateChanged(SessionStateChangeEventArgs e)
		{
			// A leg reporting a hang-up by its own side is forwarded to the other leg; only a
			// hang-up by the far side sets the relay session state.
			if (e.SessionState == SessionState.CallerHungUp)
			{
				RelayCallee.HangUp();
			}
			else if (e.SessionState == SessionState.CalleeHungUp)
			{
				Session.SetSessionState(SessionState.CalleeHungUp);
			}
			else if (e.SessionState == SessionState.Aborted)
			{
				// Aborted becomes CallerHungUp if the caller leg had already reached either
				// hang-up state, otherwise CalleeHungUp.
				if (RelayCaller.Session.SessionState == SessionState.CallerHungUp || RelayCaller.Session.SessionState == SessionState.CalleeHungUp)
				{
					Session.SetSessionState(SessionState.CallerHungUp);
				}
				else
				{
					Session.SetSessionState(SessionState.CalleeHungUp);
				}
			}
		}

		public override void Callee_SessionStateChanged(SessionStateChangeEventArgs e)
		{
			if (e.SessionState == SessionState.CalleeHungUp)
			{
				RelayCaller.HangUp();
			}
			else if (e.SessionState == SessionState.CallerHungUp)
			{
				Session.SetSessionState(SessionState.CallerHungUp);
			}
			else if (e.SessionState == SessionState.Aborted)
			{
				if (RelayCallee.Session.SessionState == SessionState.CallerHungUp || RelayCallee.Session.SessionState == SessionState.CalleeHungUp)
				{
					Session.SetSessionState(SessionState.CalleeHungUp);
				}
				else
				{
					Session.SetSessionState(SessionState.CallerHungUp);
				}
			}
		}

	}
}
