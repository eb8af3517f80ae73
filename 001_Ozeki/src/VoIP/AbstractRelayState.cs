/*
 * Base for relay states that share one relay's two legs and the relay session. By default, a state
 * report from one leg is copied onto the other leg. The report reaches the relay session only when
 * the other leg is already in that state, and the caller path copies only while the relay counts
 * as in call. TransferRequested is never passed up.
 */
namespace Ozeki.VoIP
{
    internal abstract class AbstractRelayState
    {
        protected RelayCall RelayCaller { get; private set; }
        protected RelayCall RelayCallee { get; private set; }
        protected IRelaySession Session { get; private set; }
        public abstract RelayStates State { get; }

        protected AbstractRelayState(RelayStateArgs stateArgs)
        {
            RelayCaller = stateArgs.RelayCaller;
            RelayCallee = stateArgs.RelayCallee;
            Session = stateArgs.Session;
        }

        public virtual void Start() { }

        /// <summary>
        /// E.g. while the relay counts as in call and the callee leg is InCall, a caller report of
        /// OnHold only sets the callee leg to OnHold and returns.
        /// </summary>
        public virtual void Caller_SessionStateChanged(SessionStateChangeEventArgs e)
        {
            if (SessionStateEx.IsInCall(Session.SessionState) && !SessionStateEx.IsSessionEnded(RelayCallee.Session.SessionState))
            {
                if (RelayCallee.Session.SessionState != e.SessionState)
                {
                    RelayCallee.Session.SetSessionState(e.SessionState, e.StatusCode, e.ReasonPhrase);
                    return;
                }
            }

            if (e.SessionState == SessionState.TransferRequested)
                return;
            Session.SetSessionState(e.SessionState, e.StatusCode, e.ReasonPhrase);
        }

        /// <summary>
        /// There is no in-call guard on this side: any mismatch is copied onto the caller leg.
        /// </summary>
        public virtual void Callee_SessionStateChanged(SessionStateChangeEventArgs e)
        {
            if (RelayCaller.Session.SessionState != e.SessionState)
            {
                RelayCaller.Session.SetSessionState(e.SessionState, e.StatusCode, e.ReasonPhrase);
            }
            else
            {
                if (e.SessionState == SessionState.TransferRequested)
                    return;
                Session.SetSessionState(e.SessionState, e.StatusCode, e.ReasonPhrase);
            }
        }
    }
}
