/*
 * Relays state changes between the two legs of an established call, so that a hold, unhold or
 * hang-up seen on one leg is repeated on the other, and the shared relay Session takes the new
 * state only once both legs agree. Each handler filters first: setup and ringing events are
 * dropped, and while the relay Session is TransferRequested only TransferFailed, TransferCompleted
 * and Transferring get through. States not matched go to the AbstractRelayState handlers, and the
 * two handlers mirror each other with caller and callee swapped.
 */
namespace Ozeki.VoIP
{
	internal class InCallRelayState : AbstractRelayState
	{
		public InCallRelayState(RelayStateArgs stateArgs) : base(stateArgs)
		{
		}

		public override RelayStates State { get { return RelayStates.InCall; } }

		public override void Caller_SessionStateChanged(SessionStateChangeEventArgs args)
		{
			// During a pending transfer, the other leg events are swallowed so they cannot change
			// the relay state.
			if (args.SessionState.IsSetup() == true || args.SessionState.IsRinging() == true) { }
			else if (Session.SessionState == SessionState.TransferRequested &&
						(args.SessionState != SessionState.TransferFailed &&
						 args.SessionState != SessionState.TransferCompleted &&
						 args.SessionState != SessionState.Transferring)) { }
			else if (args.SessionState == SessionState.InCall)
			{
				// When the caller reports InCall while the callee leg is still held, the callee is
				// unholded first; the relay Session becomes InCall only when this event arrives
				// with the callee already InCall.
				if (RelayCallee.Session.SessionState != SessionState.InCall)
				{
					RelayCallee.Unhold();
				}
				else
				{
					Session.SetSessionState(SessionState.InCall);
				}
			}
			else if (args.SessionState == SessionState.CalleeOnHold && RelayCallee.Session.SessionState != SessionState.CalleeOnHold)
			{
				// The hold is forwarded only once, so a callee already in CalleeOnHold is not
				// asked again.
				RelayCallee.Hold();
			}
			else if (args.SessionState == SessionState.CallerOnHold)
			{
				// If it's waiting for this state change confirmation, then Caller is ready to be Unholded
				if (RelayCallee.Session.SessionState == SessionState.OnHoldInactive)
				{
					RelayCallee.Unhold();
				}
				else
				{
					// If Callee is held, then status can be changed to CallerOnHold for Caller
					Session.SetSessionState(SessionState.CallerOnHold, args.StatusCode, args.ReasonPhrase);
				}
			}
			else if (args.SessionState == SessionState.OnHoldInactive && RelayCallee.Session.SessionState == SessionState.CallerOnHold)
			{
				// The caller went inactive while the callee waits in CallerOnHold, so the callee
				// is held as well to match.
				RelayCallee.Hold();
			}
			else if (args.SessionState == SessionState.CallerHungUp)
			{
				RelayCallee.HangUp();
			}
			else if (args.SessionState == SessionState.CalleeHungUp)
			{
				Session.SetSessionState(SessionState.CalleeHungUp);
			}
			else if (args.SessionState == SessionState.Aborted)
			{
				// Aborted is mapped to a hang-up: if the caller leg had already recorded either
				// hang-up, the relay reports CallerHungUp, otherwise CalleeHungUp.
				if (RelayCaller.Session.SessionState == SessionState.CallerHungUp || RelayCaller.Session.SessionState == SessionState.CalleeHungUp)
				{
					Session.SetSessionState(SessionState.CallerHungUp);
				}
				else
				{
					Session.SetSessionState(SessionState.CalleeHungUp);
				}
			}
			else if (args.SessionState == SessionState.TransferRequested || args.SessionState == SessionState.Transferring || args.SessionState == SessionState.TransferFailed)  { }
			else
			{
				// TransferCompleted is not in the ignored list above, so it reaches the base
				// handler along with any unmatched state.
				base.Caller_SessionStateChanged(args);
			}
		}

		/// <summary>
		/// Events from the callee leg drive RelayCaller here, and the hold checks read the caller
		/// leg's state.
		/// </summary>
		public override void Callee_SessionStateChanged(SessionStateChangeEventArgs args)
		{
			if (args.SessionState.IsSetup() == true || args.SessionState.IsRinging() == true) { }
			else if (Session.SessionState == SessionState.TransferRequested &&
						(args.SessionState != SessionState.TransferFailed &&
						 args.SessionState != SessionState.TransferCompleted &&
						 args.SessionState != SessionState.Transferring)) { }
			else if (args.SessionState == SessionState.InCall)
			{
				if (RelayCaller.Session.SessionState != SessionState.InCall)
				{
					RelayCaller.Unhold();
				}
				else
				{
					Session.SetSessionState(SessionState.InCall);
				}
			}
			else if (args.SessionState == SessionState.CallerOnHold && RelayCaller.Session.SessionState != SessionState.CallerOnHold)
			{
				RelayCaller.Hold();
			}
			else if (args.SessionState == SessionState.CalleeOnHold)
			{
				// If it's waiting for this state change confirmation, then Callee is ready to be Unholded
				if (RelayCaller.Session.SessionState == SessionState.OnHoldInactive)
				{
					RelayCaller.Unhold();
				}
				else
				{
					// If Caller is held, then status can be changed to CalleeOnHold for Callee
					Session.SetSessionState(SessionState.CalleeOnHold, args.StatusCode, args.ReasonPhrase);
				}
			}
			else if (args.SessionState == SessionState.OnHoldInactive && RelayCaller.Session.SessionState == SessionState.CalleeOnHold)
			{
				RelayCaller.Hold();
			}
			else if (args.SessionState == SessionState.CalleeHungUp)
			{
				RelayCaller.HangUp();
			}
			else if (args.SessionState == SessionState.CallerHungUp)
			{
				Session.SetSessionState(SessionState.CallerHungUp);
			}
			else if (args.SessionState == SessionState.Aborted)
			{
				// A callee leg that already shows either hang-up gives CalleeHungUp; any other
				// abort is reported as CallerHungUp.
				if (RelayCallee.Session.SessionState == SessionState.CallerHungUp || RelayCallee.Session.SessionState == SessionState.CalleeHungUp)
				{
					Session.SetSessionState(SessionState.CalleeHungUp);
				}
				else
				{
					Session.SetSessionState(SessionState.CallerHungUp);
				}
			}
			else if (args.SessionState == SessionState.TransferRequested || args.SessionState == SessionState.Transferring || args.SessionState == SessionState.TransferFailed)  { }
			else
			{
				base.Callee_SessionStateChanged(args);
			}
		}

	}
}
