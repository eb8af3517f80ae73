namespace Ozeki.VoIP
{
	/// <summary>
	/// Transfer in progress: the legs are left to the transfer, and only the end of a leg (the
	/// transferor hanging up once the transfer is done, or a failed transfer) reaches the relay
	/// session.
	/// </summary>
	internal class TransferRelayState : AbstractRelayState
	{
		public TransferRelayState(RelayStateArgs stateArgs) : base(stateArgs)
		{
		}

		public override RelayStates State { get { return RelayStates.Transferring; } }

		public override void Caller_SessionStateChanged(SessionStateChangeEventArgs args)
		{
			if (args.SessionState.IsSessionEnded())
			{
				Session.SetSessionState(args.SessionState, args.StatusCode, args.ReasonPhrase);
			}
		}

		public override void Callee_SessionStateChanged(SessionStateChangeEventArgs args)
		{
			if (args.SessionState.IsSessionEnded())
			{
				Session.SetSessionState(args.SessionState, args.StatusCode, args.ReasonPhrase);
			}
		}
	}
}
