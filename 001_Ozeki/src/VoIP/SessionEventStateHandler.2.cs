/*
 * Drives the event handling of a peer-to-peer session by holding one event state object for the
 * caller and one for the callee. ChangeStates maps a session-wide phase to a pair of per-party
 * states under the shared lock, and the two factory methods pick the concrete state class for each
 * party. Each per-party state receives this handler in its arguments. The On methods forward
 * reports to the upper session, with session state adjusted for mutual hold. Start then starts the
 * state of the party named by StartWith.
 */
using Ozeki.Common;
using System;

namespace Ozeki.VoIP
{
    class SessionEventStateHandler : ICallEventInvocatorBase
    {
        protected IUpperSession Session { get; private set; }
        protected ISessionCall Caller { get; private set; }
        protected ISessionCall Callee { get; private set; }
        protected CallParty StartWith { get; private set; }

        /// <summary>
        /// Replaced wholesale by SetCallerState and SetCalleeState; replacing a state does not
        /// start it.
        /// </summary>
        internal InitialCallEventState CallerState { get; private set; }
        internal InitialCallEventState CalleeState { get; private set; }

        /// <summary>
        /// Each party's arguments name it as its own call and the other party as the peer, with
        /// true marking the caller's side; both carry this handler.
        /// </summary>
        private CallEventStateArgs _callerArgs;
        private CallEventStateArgs _calleeArgs;

        /// <summary>
        /// Reaches only the callee's setup state.
        /// </summary>
        private bool _sendErrorResponse;

        /// <summary>
        /// Lock object supplied by the session and shared with derived handlers, which take it in
        /// their InviteFinished handlers.
        /// </summary>
        protected object Sync { get; private set; }
        protected Ozeki.Common.ILog _logger;
        public P2PEventStates State { get; private set; }

        public SessionEventStateHandler(IUpperSession session, ISessionCall caller, ISessionCall callee, bool sendErrorResponse, object sync, P2PEventStates state, CallParty startWith)
        {
            Caller = caller;
            Callee = callee;
            Session = session;
            _sendErrorResponse = sendErrorResponse;
            StartWith = startWith;

            // Logger name, for example PBX.Session.abc.P2P for session ID abc; the same logger
            // records each state created.
            _logger = LogManager.GetLogger(String.Format("{0}.{1}.{2}", "PBX.Session", session.SessionID, SubSessionType.P2P));

            _callerArgs = new CallEventStateArgs(Caller, Callee, true, this);
            _calleeArgs = new CallEventStateArgs(Callee, Caller, false, this);
            Sync = sync;
            // Both parties start in an initial state before ChangeStates applies the requested
            // phase. Sync is assigned before that call because ChangeStates locks on it, and a
            // null sync would make the lock throw.
            CallerState = new InitialCallEventState(_callerArgs);
            CalleeState = new InitialCallEventState(_calleeArgs);
            ChangeStates(state);
        }

        public virtual void OnRedirected(RedirectionInfo redirectionInfo)
        {
            Session.OnRedirected(redirectionInfo);
        }

        /// <summary>
        /// Overrides the requested state when both parties are held. Both RemoteHeld or
        /// InactiveHeld, in any mix, gives OnHold; both InactiveHeld gives OnHoldInactive, because
        /// that check runs second. For example, caller RemoteHeld with callee InactiveHeld yields
        /// OnHold. callParty is not used here, and Session must implement IStatefulSession or the
        /// cast throws.
        /// </summary>
        public virtual void OnChangeSessionState(CallParty callParty, SessionState newState, int statusCode = 0, string reasonPhrase = null)
        {
            if ((Caller.CallState == CallState.RemoteHeld || Caller.CallState == CallState.InactiveHeld)
                && (Callee.CallState == CallState.RemoteHeld || Callee.CallState == CallState.InactiveHeld))
            {
                newState = SessionState.OnHold;
            }

            if (Caller.CallState == CallState.InactiveHeld && Callee.CallState == CallState.InactiveHeld)
            {
                newState = SessionState.OnHoldInactive;
            }

            ((IStatefulSession)Session).SetSessionState(newState, statusCode, reasonPhrase);
        }

        public virtual void OnAttendedTransferRequest(ISessionCall transferor, ISessionCall transferee, ISessionCall target)
        {
            // Reported with CallParty.All.
            Session.OnAttendedTransferRequested(transferor, transferee, target, CallParty.All);
        }

        public virtual void OnBlindTransferRequest(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target)
        {
            Session.OnBlindTransferRequested(transferor, transferee, target);
        }

        public virtual void OnReInviteRequested(CallParty callParty, ISessionCall call, InviteArgs args)
        {
            Session.OnReInviteRequested(callParty, call, args, false);
        }

        public virtual void OnMessageSent(Message e)
        {
            Session.OnMessageSent(e);
        }

        public void ChangeStates(P2PEventStates state)
        {
            lock (Sync)
            {
                State = state;
                switch (state)
                {
                    case P2PEventStates.Setup:
                        // Setup applies only when both parties are idle; otherwise State changes
                        // but the party states stay as they are.
                        if (CallerState.Type == CallEventStates.Idle && CalleeState.Type == CallEventStates.Idle)
                        {
                            SetCallerState(CallEventStates.Setup);
                            SetCalleeState(CallEventStates.Setup);
                        }
                        break;

                    case P2PEventStates.TransferSetup:
                        SetCallerState(CallEventStates.TransfereeSetup);
                        SetCalleeState(CallEventStates.TransferTargetSetup);
                        break;

                    case P2PEventStates.InCall:
                        // The caller moves to InCall unless it is already InCall or in
                        // ThirdPartyHold. The callee moves unless it is already InCall or the
                        // caller is in ThirdPartyHold.
                        if (CallerState.Type != CallEventStates.InCall && CallerState.Type != CallEventStates.ThirdPartyHold)
                        {
                            SetCallerState(CallEventStates.InCall);
                        }

                        if (CalleeState.Type != CallEventStates.InCall && CallerState.Type != CallEventStates.ThirdPartyHold)
                        {
                            SetCalleeState(CallEventStates.InCall);
                        }
                        break;

                    case P2PEventStates.Transfer:
                        // Roles follow whether the session's transferor equals the caller; with no
                        // transfer in progress, both states are kept.
                        if (Session.Transfer != null)
                        {
                            if (Session.Transfer.Transferor.Equals(Caller))
                            {
                                SetCallerState(CallEventStates.Transferor);
                                SetCalleeState(CallEventStates.Transferee);
                            }
                            else
                            {
                                SetCallerState(CallEventStates.Transferee);
                                SetCalleeState(CallEventStates.Transferor);
                            }
                        }
                        break;

                    case P2PEventStates.PBXReInvite:
                        SetCallerState(CallEventStates.PBXReInvite);
                        SetCalleeState(CallEventStates.PBXReInvite);
                        break;

                    case P2PEventStates.ThirdPartyHold:
                        SetCallerState(CallEventStates.ThirdPartyHold);
                        SetCalleeState(CallEventStates.ThirdPartyHold);
                        break;

                    case P2PEventStates.ThirdPartyUnhold:
                        SetCallerState(CallEventStates.ThirdPartyUnhold);
                        SetCalleeState(CallEventStates.ThirdPartyUnhold);
                        break;
                }
            }
        }

        /// <summary>
        /// Neither locks Sync itself nor starts the new state.
        /// </summary>
        public void SetCallerState(CallEventStates state)
        {
            CallerState = CreateCallerState(state);
        }

        /// <summary>
        /// TransferTargetSetup has no caller variant, so it and any unlisted value yield a plain
        /// InitialCallEventState. The re-INVITE state gets false here and true for the callee.
        /// </summary>
        public InitialCallEventState CreateCallerState(CallEventStates state)
        {
            _logger.LogWithCode(85069, "caller", state);
            switch (state)
            {
                case CallEventStates.Setup:
                    return new CallerSetupEventState(_callerArgs);
                case CallEventStates.InCall:
                    return new InCallEventState(_callerArgs);
                case CallEventStates.Transferor:
                    return new TransferorCallEventState(_callerArgs);
                case CallEventStates.Transferee:
                    return new TransfereeCallEventState(_callerArgs);
                case CallEventStates.TransfereeSetup:
                    return new TransfereeSetupEventState(_callerArgs);
                case CallEventStates.TransferTargetSetup:
                    break;
                case CallEventStates.ThirdPartyHold:
                    return new ThirdPartyHoldEventState(_callerArgs);
                case CallEventStates.ThirdPartyUnhold:
                    return new ThirdPartyUnholdEventState(_callerArgs);
                case CallEventStates.PBXReInvite:
                    return new PBXReInviteEventState(_callerArgs, false);
            }

            return new InitialCallEventState(_callerArgs);
        }

        public void SetCalleeState(CallEventStates state)
        {
            CalleeState = CreateCalleeState(state);
        }

        /// <summary>
        /// Mirrors CreateCallerState for the callee, except that TransferTargetSetup has its own
        /// state and Setup receives _sendErrorResponse.
        /// </summary>
        public InitialCallEventState CreateCalleeState(CallEventStates state)
        {
            _logger.LogWithCode(85069, "callee", state);
            switch (state)
            {
                default:
                    return new InitialCallEventState(_calleeArgs);
                case CallEventStates.Setup:
                    return new CalleeSetupEventState(_calleeArgs, _sendErrorResponse);
                case CallEventStates.InCall:
                    return new InCallEventState(_calleeArgs);
                case CallEventStates.Transferor:
                    return new TransferorCallEventState(_calleeArgs);
                case CallEventStates.Transferee:
                    return new TransfereeCallEventState(_calleeArgs);
                case CallEventStates.TransfereeSetup:
                    return new TransfereeSetupEventState(_calleeArgs);
                case CallEventStates.TransferTargetSetup:
                    return new TransferTargetSetupEventState(_calleeArgs);
                case CallEventStates.ThirdPartyHold:
                    return new ThirdPartyHoldEventState(_calleeArgs);
                case CallEventStates.ThirdPartyUnhold:
                    return new ThirdPartyUnholdEventState(_calleeArgs);
                case CallEventStates.PBXReInvite:
                    return new PBXReInviteEventState(_calleeArgs, true);
            }
        }

        /// <summary>
        /// Starts only the party named by StartWith. Starting the other side is left to derived
        /// handlers, as the re-INVITE handler does when the caller's INVITE finishes.
        /// </summary>
        internal virtual void Start()
        {
            if (StartWith == CallParty.Caller)
                CallerState.Start();
            else
                CalleeState.Start();
        }
    }
}
