/*
 * Defines the shared behaviour of a relay session's state objects, which take the relayed caller
 * leg, callee leg and the relay session from a RelayStateArgs at construction. Session-state
 * changes from either leg are either mirrored onto the opposite leg's session or applied to the
 * relay session itself. Subclasses report their own RelayStates value and may override Start and
 * either change handler.
 */
namespace Ozeki.VoIP
{
    internal abstract class AbstractRelayState
    {
        public abstract RelayStates State { get; }

        protected RelayCall RelayCaller { get; private set; }
        protected RelayCall RelayCallee { get; private set; }
        protected IRelaySession Session { get; private set; }

        protected AbstractRelayState(RelayStateArgs stateArgs)
        {
            RelayCaller = stateArgs.RelayCaller;
            RelayCallee = stateArgs.RelayCallee;
            Session = stateArgs.Session;
        }

        public virtual void Start()
        {
        }

        public virtual void Caller_SessionStateChanged(SessionStateChangeEventArgs e)
        {
            // The change is copied to the callee only when three things hold: the relay session is
            // in a call, the callee's session has not ended, and the callee is not already in that
            // state. For example, an InCall relay with an InCall callee gets the caller's
            // CallerOnHold pushed to the callee.
            if (Session.SessionState.IsInCall() &&
                !RelayCallee.Session.SessionState.IsSessionEnded() &&
                RelayCallee.Session.SessionState != e.SessionState) {
                RelayCallee.Session.SetSessionState(e.SessionState, e.StatusCode, e.ReasonPhrase);
            }
            else {
                // A transfer request from a leg never becomes the relay session's own state.
                if (e.SessionState == SessionState.TransferRequested)
                    return;

                Session.SetSessionState(e.SessionState, e.StatusCode, e.ReasonPhrase);
            }
        }

        public virtual void Callee_SessionStateChanged(SessionStateChangeEventArgs e)
        {
            // Unlike the caller path, the callee's change is mirrored whenever the caller's state
            // differs, without checking the relay session or whether the session has ended.
            if (RelayCaller.Session.SessionState != e.SessionState) {
                RelayCaller.Session.SetSessionState(e.SessionState, e.StatusCode, e.ReasonPhrase);
            }
            else {
                if (e.SessionState == SessionState.TransferRequested)
                    return;

                Session.SetSessionState(e.SessionState, e.StatusCode, e.ReasonPhrase);
            }
        }
    }
}
