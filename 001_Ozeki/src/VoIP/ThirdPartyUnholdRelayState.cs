/*
 * Takes both legs of a relayed call out of hold one leg at a time. Start unholds whichever leg the
 * current states allow, and each leg's InCall or hold confirmation then triggers the next step on
 * the other leg. The relay Session state is set only when both legs report matching states, and
 * events not matched here are dropped rather than passed to a base handler.
 */
namespace Ozeki.VoIP
{
	internal class ThirdPartyUnholdRelayState : AbstractThirdPartyHoldRelayState
	{
		public override RelayStates State { get { return RelayStates.ThirdPartyUnhold; } }

		public ThirdPartyUnholdRelayState(RelayStateArgs stateArgs) : base(stateArgs)
		{
		}

		/// <summary>
		/// With the caller in CallerOnHold and the callee in CalleeOnHold, the caller is unholded
		/// first; if the callee is OnHoldInactive instead, the callee goes first. Other
		/// combinations start nothing.
		/// </summary>
		public override void Start()
		{
			if (RelayCaller.Session.SessionState == SessionState.CallerOnHold)
			{
				if (RelayCallee.Session.SessionState == SessionState.CalleeOnHold)
				{
					RelayCaller.Unhold();
				}
				else if (RelayCallee.Session.SessionState == SessionState.OnHoldInactive)
				{
					RelayCallee.Unhold();
				}
			}
			else if (RelayCaller.Session.SessionState == SessionState.OnHoldInactive)
			{
				RelayCaller.Unhold();
			}
		}

		public override void Caller_SessionStateChanged(SessionStateChangeEventArgs e)
		{
			if (e.SessionState == SessionState.InCall)
			{
				// A callee still in CallerOnHold keeps the hold, so the caller is put back on
				// hold; otherwise the callee is unholded next.
				if (RelayCallee.Session.SessionState == SessionState.CallerOnHold)
				{
					RelayCaller.Hold();
				}
				else
				{
					RelayCallee.Unhold();
				}
			}
			else if (e.SessionState == SessionState.CalleeOnHold)
			{
				if (RelayCallee.Session.SessionState == SessionState.CalleeOnHold)
				{
					Session.SetSessionState(SessionState.CalleeOnHold);
				}
				else if (RelayCallee.Session.SessionState == SessionState.OnHoldInactive)
				{
					RelayCallee.Unhold();
				}
			}
			else if (e.SessionState == SessionState.CallerOnHold)
			{
				if (RelayCallee.Session.SessionState == SessionState.CallerOnHold)
				{
					Session.SetSessionState(SessionState.CallerOnHold);
				}
			}
		}

		public override void Callee_SessionStateChanged(SessionStateChangeEventArgs e)
		{
			if (e.SessionState == SessionState.InCall)
			{
				// The relay reports InCall only when the caller no longer shows CalleeOnHold.
				if (RelayCaller.Session.SessionState == SessionState.CalleeOnHold)
				{
					RelayCallee.Hold();
				}
				else
				{
					Session.SetSessionState(SessionState.InCall);
				}
			}
      else if (e.SessionState == SessionState.CallerOnHold)
			{
				if (RelayCaller.Session.SessionState == SessionState.CallerOnHold)
				{
					Session.SetSessionState(SessionState.CallerOnHold);
				}
			}
			else if (e.SessionState == SessionState.CalleeOnHold)
			{
				if (RelayCaller.Session.SessionState == SessionState.CalleeOnHold)
				{
					Session.SetSessionState(SessionState.CalleeOnHold);
				}
			}
		}
	}
}
