/*
 * Coordinates a re-INVITE sent by the PBX to both parties. The caller's INVITE runs first, its
 * completion starts the callee's, and the session state is reported only once both have finished.
 * State changes requested in between are remembered rather than forwarded, except a session end,
 * which passes through at once.
 */
using System;

namespace Ozeki.VoIP
{
    class PBXReInviteEventStateHandler : SessionEventStateHandler
    {
        /// <summary>
        /// Latest requested state; it starts as the session's current state and is what OnFinished
        /// reports.
        /// </summary>
        private SessionState _newState;

        protected bool CallerReady { get; set; }
        protected bool CalleeReady { get; set; }

        public PBXReInviteEventStateHandler(IUpperSession session, ISessionCall caller, ISessionCall callee, bool sendErrorResponse, object sync, P2PEventStates state, CallParty startWith)
            : base(session, caller, callee, sendErrorResponse, sync, state, startWith)
        {
            _newState = session.SessionState;

            Caller.Invite.InviteFinished += Caller_InviteFinished;
            Callee.Invite.InviteFinished += Callee_InviteFinished;
        }

        public override void OnChangeSessionState(CallParty callParty, SessionState newState, int statusCode = 0, string reasonPhrase = null)
        {
            _newState = newState;

            if (newState.IsSessionEnded())
            {
                base.OnChangeSessionState(callParty, newState, statusCode, reasonPhrase);
            }
        }

        private void Caller_InviteFinished(object sender, EventArgs e)
        {
            lock (Sync)
            {
                CallerReady = true;
                if (OnFinished())
                    return;

                // The callee side starts only after the caller finishes, and only when the two are
                // not both ready already.
                CalleeState.Start();
            }
        }

        private void Callee_InviteFinished(object sender, EventArgs e)
        {
            lock (Sync)
            {
                CalleeReady = true;
                OnFinished();
            }
        }

        /// <summary>
        /// Returns false until both flags are set. It then detaches both handlers so that no later
        /// InviteFinished repeats the report, and reports the stored state as coming from the
        /// caller.
        /// </summary>
        protected bool OnFinished()
        {
            if (!CallerReady || !CalleeReady)
                return false;

            UnsubscribeFromEvents();

            base.OnChangeSessionState(CallParty.Caller, _newState);
            return true;
        }

        private void UnsubscribeFromEvents()
        {
            Caller.Invite.InviteFinished -= Caller_InviteFinished;
            Callee.Invite.InviteFinished -= Callee_InviteFinished;
        }
    }
}
