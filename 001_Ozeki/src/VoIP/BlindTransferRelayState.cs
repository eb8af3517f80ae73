/*
 * Relay state for blind transfer setup: it starts from the caller leg as SetupRelayState does and
 * defers each state it does not handle itself to that base.
 */
namespace Ozeki.VoIP
{
	internal class BlindTransferRelayState : SetupRelayState
	{
		public BlindTransferRelayState(RelayStateArgs stateArgs) : base(stateArgs)
		{
		}

		public override RelayStates State { get { return RelayStates.BlindTransferSetup; } }

		public override void Start()
		{
			RelayCaller.Session.Start();
		}

		public override void Caller_SessionStateChanged(SessionStateChangeEventArgs args)
		{
			// A hang-up on the caller leg in either direction cancels the callee leg and gives the
			// relay session the same hang-up state.
			if (args.SessionState == SessionState.CallerHungUp || args.SessionState == SessionState.CalleeHungUp)
			{
				RelayCallee.Cancel();
				Session.SetSessionState(args.SessionState);
			}
			else if (args.SessionState == SessionState.InCall)
			{
				Session.SetSessionState(SessionState.InCall);
			}
			else
			{
				base.Caller_SessionStateChanged(args);
			}
		}

		public override void Callee_SessionStateChanged(SessionStateChangeEventArgs args)
		{
			// When the callee leg ends, its end state, status code and reason are copied onto the
			// caller leg; a redirect also passes on the redirection info.
			if (args.SessionState.IsSessionEnded())
			{
				RelayCaller.Session.SetSessionState(args.SessionState, args.StatusCode, args.ReasonPhrase);
				if (args.SessionState == SessionState.Redirected && RelayCallee.Session.RedirectionInfo != null)
				{
					Session.OnRedirected(RelayCallee.Session.RedirectionInfo);
				}
			}
			else if (args.SessionState.IsRinging())
			{
				Session.SetSessionState(args.SessionState, args.StatusCode, args.ReasonPhrase);
			}
			else
			{
				base.Callee_SessionStateChanged(args);
			}
		}

	}
}
