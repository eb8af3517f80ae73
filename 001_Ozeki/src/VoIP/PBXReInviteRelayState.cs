namespace Ozeki.VoIP
{
	/// <summary>
	/// Sends a re-invite on both legs and restores the relay session state once both legs have
	/// reported back.
	/// </summary>
	internal class PBXReInviteRelayState : AbstractThirdPartyHoldRelayState
	{

		/// <summary>
		/// Each flag is set by the first state change from its leg; both must be set before the
		/// state is restored.
		/// </summary>
		bool _callerReady;
		bool _calleeReady;

		public override RelayStates State { get { return RelayStates.PBXReInvite; } }

		public PBXReInviteRelayState(RelayStateArgs stateArgs) : base(stateArgs)
		{
		}

		public override void Start()
		{
			bool startCaller = true;
			// A hold or unhold left half done on a leg is finished with Hold or Unhold instead of
			// a re-invite, and that request stands in for the re-invite.
			if (RelayCaller.Session.Caller.CallState == CallState.InCall)
			{
				// Sender has recieved a Hold request, but has not handled the network's response yet -> Send Unhold request to network
				if (RelayCaller.Session.Callee.CallState == CallState.LocalHeld || RelayCaller.Session.Callee.CallState == CallState.InactiveHeld)
				{
					RelayCaller.Unhold();
					startCaller = false;
				}
			}
			else if (RelayCaller.Session.Caller.CallState == CallState.RemoteHeld && RelayCaller.Session.Callee.CallState != CallState.LocalHeld && RelayCaller.Session.Callee.CallState != CallState.InactiveHeld)
			{
				// Sender has sent a Hold request which succeeded, but has not recieved the network's response yet -> Send Hold request to network
				RelayCaller.Hold();
				startCaller = false;
			}

			if(startCaller)
				RelayCaller.Session.SendPBXReInvite(CallParty.Callee);

			bool startCallee = true;
			// Same decision for the callee leg, with the caller and callee sides swapped.
			if (RelayCallee.Session.Callee.CallState == CallState.InCall)
			{
				// Caller has recieved a Hold request, but has not handled the network's response yet -> Send Unhold request to network
				if (RelayCallee.Session.Caller.CallState == CallState.LocalHeld || RelayCallee.Session.Caller.CallState == CallState.InactiveHeld)
				{
					RelayCallee.Unhold();
					startCallee = false;
				}
			}
			else if (RelayCallee.Session.Callee.CallState == CallState.RemoteHeld && RelayCallee.Session.Caller.CallState != CallState.LocalHeld && RelayCallee.Session.Caller.CallState != CallState.InactiveHeld)
			{
				// Caller has sent a Hold request which succeeded, but has not recieved the network's response yet -> Send Hold request to network
				RelayCallee.Hold();
				startCallee = false;
			}

			if(startCallee)
				RelayCallee.Session.SendPBXReInvite(CallParty.Caller);
		}

		public override void Caller_SessionStateChanged(SessionStateChangeEventArgs e)
		{
			_callerReady = true;
			OnFinished();
		}

		public override void Callee_SessionStateChanged(SessionStateChangeEventArgs e)
		{
			_calleeReady = true;
			OnFinished();
		}

		void OnFinished()
		{
			if (_callerReady == false || _calleeReady == false)
			{
				return;
			}

			// Setting the current state again publishes it once both legs have answered, so
			// listeners see the re-invite as ended.
			Session.SetSessionState(Session.SessionState);
		}

	}
}
