/*
 * Relay state for call setup. Start starts the caller leg, and the caller reaching a setup state
 * starts the callee leg. The callee's ringing, answer, cancel, redirect or failure is relayed back
 * to the caller leg. The session goes InCall on the caller leg's InCall report, not the callee's;
 * the callee's InCall only triggers Accept on the caller leg.
 */
namespace Ozeki.VoIP
{
	internal class SetupRelayState : AbstractRelayState
	{
		public SetupRelayState(RelayStateArgs stateArgs) : base(stateArgs)
		{
		}

		public override RelayStates State { get { return RelayStates.Setup; } }

		public override void Start()
		{
			RelayCaller.Session.Start();
		}

		public override void Caller_SessionStateChanged(SessionStateChangeEventArgs args)
		{
			if (args.SessionState.IsSetup())
			{
				// The callee leg is started only after the caller leg reaches a setup state, so
				// the legs are set up in that order.
				RelayCallee.Session.Start();
			}
			else if (args.SessionState.IsRinging()) { }
			else if (args.SessionState == SessionState.Cancelled)
			{
				RelayCallee.Cancel();
			}
			else if (args.SessionState == SessionState.InCall)
			{
				Session.SetSessionState(SessionState.InCall);
			}
			else if (args.SessionState == SessionState.Redirected) { }
			else
			{
				base.Caller_SessionStateChanged(args);
			}
		}

		public override void Callee_SessionStateChanged(SessionStateChangeEventArgs args)
		{
			if (args.SessionState.IsSetup())
			{
				Session.SetSessionState(args.SessionState);
			}
			else if (args.SessionState.IsRinging())
			{
				RelayCaller.Ringing();
				RelayCaller.EnsureRinging();
				Session.SetSessionState(args.SessionState);
			}
			else if (args.SessionState == SessionState.Cancelled)
			{
				Session.SetSessionState(SessionState.Cancelled);
			}
			else if (args.SessionState == SessionState.InCall)
			{
				// Accepts the caller leg with the media types the callee leg agreed to, so both
				// legs use the same media.
				RelayCaller.Accept(RelayCallee.Session.Callee.MediaDescription.ActiveMediaTypes);
			}
			else if (args.SessionState == SessionState.Redirected)
			{
				RelayCaller.Session.SetSessionState(SessionState.Redirected);
				if (RelayCallee.Session.RedirectionInfo != null)
				{
					Session.OnRedirected(RelayCallee.Session.RedirectionInfo);
				}
			}
			else if (args.SessionState.IsSessionEnded() && RelayCaller.Session.SessionState.IsRinging())
			{
				// A callee failure while the caller leg is still ringing rejects the caller leg
				// with the callee's status code; other end states fall to the base handler.
				RelayCaller.Reject(args.StatusCode);
			}
			else
			{
				base.Callee_SessionStateChanged(args);
			}
		}
	}
}
