/*
 * Relay state for a transfer target: it starts only the callee leg, reports the session InCall
 * when that leg answers or ends it with that leg's end state, and cancels the callee leg if the
 * caller leg hangs up.
 */
namespace Ozeki.VoIP
{
	internal class TransferTargetRelayState : SetupRelayState
	{
		public TransferTargetRelayState(RelayStateArgs stateArgs) : base(stateArgs)
		{
		}

		public override RelayStates State { get { return RelayStates.BlindTransferSetup; } }

		public override void Start()
		{
			RelayCallee.Session.Start();
		}

		public override void Caller_SessionStateChanged(SessionStateChangeEventArgs args)
		{
			if (args.SessionState == SessionState.CallerHungUp || args.SessionState == SessionState.CalleeHungUp)
			{
				RelayCallee.Cancel();
			}
		}

		public override void Callee_SessionStateChanged(SessionStateChangeEventArgs args)
		{
			if (args.SessionState == SessionState.InCall)
			{
				Session.SetSessionState(SessionState.InCall);
			}
			else if (args.SessionState.IsSessionEnded())
			{
				Session.SetSessionState(args.SessionState, args.StatusCode, args.ReasonPhrase);
			}
		}
	}
}
