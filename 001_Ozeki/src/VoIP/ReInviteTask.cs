namespace Ozeki.VoIP
{
	/// <summary>
	/// Ends a re-invite on a hold or in-call state change or, unless told to ignore it, when the
	/// invite finishes.
	/// </summary>
	internal class ReInviteTask : AbstractSessionTask
	{
		ISessionCall _call;
		bool _ignoreReInviteFinished;

		public ReInviteTask(IStatefulSession session, TaskType type, ISessionCall call, bool ignoreReInviteFinished, InviteArgs args, System.Action action)
			: base(session, type, action)
		{
			// An empty mode is logged when the invite carries no media description.
			var communicationMode = args.MediaDescription != null ? args.MediaDescription.GetCommunicationMode().ToString() : "";
			Params = string.Format("Extension:{0}, CSeq:{1}, CM:{2}", call.Owner.ExtensionID, args.CSeq, communicationMode);
			_call = call;
			_ignoreReInviteFinished = ignoreReInviteFinished;

			// Unsubscribed in End, so the call does not keep this task alive.
			_call.Invite.InviteFinished += Call_InviteFinished;
		}

		void Call_InviteFinished(object sender, System.EventArgs e)
		{
			// A state change still ends the task even when the invite-finished event is ignored.
			if (_ignoreReInviteFinished)
			{
				//  Ignore this: If a 200 OK response with proper SDP has already been received, the re - INVITE was successful
				//  but there is no need to finish this process.
				//
				// https://tools.ietf.org/html/rfc6141#section-5.8
				//   A
				//   |
				//	 |INVITE F1
				//	 |A=sendonly   (G711)
				//	 |c=IN IP4 [A]  (0.0.0.0 if initiator is B)
				//	 |X-cnt=1  (for cookie)
				//	 v
				//	 ------------>
				//		| F1 100 F1
				//		|<------------
				//		|
				//		|200 OK F1
				//		|A=recvonly   (G711)
				//		|c=IN IP4 [C]
				//		|X-cnt=1
				//		|<------------
				// ACK    |
				// A=direction=active   (G711)
				// ------------>  |
				//   |
				//   v
				//   B         |
				//             |INVITE F2
				//             |A=sendonly
				//             |c=IN IP4 [A]  (0.0.0.0 if initiator is B)
				//             | X-cnt=2
				//             v
				// <------------
				//     |
				// 100 F2   |
				// ------------>  |
				//     |
				// 200 OK F2
				// A=recvonly   (G729)
				// c=IN IP4 [C]
				// X-cnt=2
				// ------------>  |
				// <------------
				// |ACK
				// |A=direction=passive   (G729)
				// | hold |
				// |X-cnt=2
				// v
				// ------------>
				//     |
				//     |
				//     |
				//     |
				//     |
				//     C

				return;
			}

			End();
		}

		protected override void Session_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
		{
			if (e.SessionState.IsHeld() || e.SessionState == SessionState.InCall)
			{
				// Both paths can run; OnFinished keeps Finished to a single raise.
				End();
			}
		}

		void End()
		{
			_call.Invite.InviteFinished -= Call_InviteFinished;
			OnFinished();
		}
	}
}
