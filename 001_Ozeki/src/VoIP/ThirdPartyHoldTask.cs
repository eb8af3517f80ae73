/*
 * Session task that finishes when the session reports any held state or InCall.
 */
namespace Ozeki.VoIP
{
	internal class ThirdPartyHoldTask : AbstractSessionTask
	{
		public ThirdPartyHoldTask(IStatefulSession session, TaskType type, System.Action action)
			: base(session, type, action)
		{
		}

		protected override void Session_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
		{
			if (e.SessionState.IsHeld() == true || e.SessionState == SessionState.InCall)
			{
				OnFinished();
			}
		}
	}
}
