/*
 * Session task that finishes once the session reports Transferring or TransferFailed; other state
 * changes, TransferCompleted included, leave it running.
 */
namespace Ozeki.VoIP
{
    class TransferTask : AbstractSessionTask
    {
        public TransferTask(IStatefulSession session, TaskType type, System.Action action)
            : base(session, type, action)
        {
        }
        protected override void Session_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            if (e.SessionState == SessionState.Transferring || e.SessionState == SessionState.TransferFailed)
            {
                OnFinished();
            }
        }
    }
}
