namespace Ozeki.VoIP
{
	/// <summary>
	/// Attended transfer: the caller leg is started first, and the callee leg only once the caller
	/// leg rings.
	/// </summary>
	internal class AttendedRelayState : AbstractRelayState
	{
		public AttendedRelayState(RelayStateArgs stateArgs) : base(stateArgs)
		{
		}

		public override RelayStates State { get { return RelayStates.AttendedTransfer; } }

		public override void Start()
		{
			RelayCaller.Session.Start();
		}

		public override void Caller_SessionStateChanged(SessionStateChangeEventArgs args)
		{
			// Both legs must be set up before the transfer can be confirmed, so the callee leg
			// starts here.
			if (args.SessionState.IsRinging())
			{
				RelayCallee.Session.Start();

				// At this point, connection is established with the sender, so confirm the transfer by accepting the incoming call request
				RelayCaller.Accept(RelayCallee.Session.Callee.MediaDescription.ActiveMediaTypes);
			}
			else if (RelayCallee.Session.SessionState.IsSetup() || RelayCallee.Session.SessionState.IsRinging() == true) { }
			else
			{
				Session.SetSessionState(args.SessionState, args.StatusCode, args.ReasonPhrase);
			}
		}

		public override void Callee_SessionStateChanged(SessionStateChangeEventArgs args)
		{
			if (args.SessionState.IsRinging())
			{
				// At this point, connection is established with the sender, so confirm the transfer by accepting the incoming call request
				// In non-SIP protocol sessions, the Callee.MediaDescription may be null, so use Caller.MediaDescription.ActiveMediaTypes
				RelayCallee.Accept(RelayCaller.Session.Caller.MediaDescription.ActiveMediaTypes);
			}
			else if (args.SessionState == SessionState.InCall)
			{
				// Once the callee leg is in the call, the relay session's parties are switched to
				// the callee side.
				Session.SwitchParties(CallParty.Callee);
			}

			// Callee-side states are passed on only after the caller leg has left setup and
			// ringing.
			if (RelayCaller.Session.SessionState.IsSetup() || RelayCaller.Session.SessionState.IsRinging()) { }
			else
			{
				Session.SetSessionState(args.SessionState, args.StatusCode, args.ReasonPhrase);
			}
		}

	}
}
