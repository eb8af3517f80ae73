using System;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /* Notes:
     * 1 - When call is established it has two call legs: Caller (A) and Callee (B)
     * 2 - There can be requests from the caller (A): INVITE from caller (A), BYE from caller (A), CANCEL from caller (A)
     * 3 - There can be requests from the callee (B): INVITE from callee (B), BYE from callee (B), CALNCEL from callee (B)
     * 4 - The server can send requests to the caller (A): INVITE, BYE, CALNCEL
     * 4 - The server can send requests to the callee (B): INVITE, BYE, CALNCEL
     * 5 - The requester part (humanoperator or application) can send responses to the caller (A) and callee (B): OK, DECLINE, SESSION PROGRESS
     * 6 - The server can send responses: OK, DECLINE, SESSION PROGRESS
     */
    internal class CallEventsBase
    {
        /// <summary>
        /// Caller is leg A and Callee is leg B; each leg's events go to the current state handler's
        /// state for that leg.
        /// </summary>
        private IUpperSession _session;
        private bool _sendErrorResponse;
        private object _sync;

        /// <summary>
        /// Replaced or advanced by ChangeEventState; every event handler reads it at call time, so
        /// events follow the current state.
        /// </summary>
        private SessionEventStateHandler _eventStateHandler;
        private ILog _logger;

        protected ISessionCall Caller { get; private set; }
        protected ISessionCall Callee { get; private set; }
        protected InitialCallEventState CallerState { get { return _eventStateHandler.CallerState; } }
        protected InitialCallEventState CalleeState { get { return _eventStateHandler.CalleeState; } }

        public CallEventsBase(string sessionID, ISessionCall caller, ISessionCall callee, IUpperSession session, bool sendErrorResponse, object sync)
        {
            this.Caller = caller;
            this.Callee = callee;
            this._session = session;
            this._sendErrorResponse = sendErrorResponse;
            this._sync = sync;

            _logger = Ozeki.Common.LogManager.GetLogger(string.Format("{0}.{1}.{2}", Ozeki.Common.Constants.Logger_PBX_Session, sessionID, SubSessionType.P2P));
            // Builds the first handler, so CallerState and CalleeState are never null after
            // construction.
            ChangeEventState(P2PEventStates.Initial);
        }

        /// <summary>
        /// Subscribes only to caller's events
        /// </summary>
        private void SubscribeCallerEvents()
        {
            Caller.Invite.BeginCallIndication += Caller_BeginCallIndication;
            Caller.Invite.InitialInviteReceived += Caller_InitialInviteReceived;
            Caller.Invite.ReInviteReceived += Caller_ReInviteReceived;
            Caller.Invite.InviteResponseReceived += Caller_InviteResponseReceived;
            Caller.Invite.AckReceived += Caller_AcknowledgeReceived;

            Caller.Cancel.CancelReceived += Caller_CancelReceived;

            Caller.Bye.ByeReceived += Caller_ByeReceived;

            Caller.Message.MessageReceived += Caller_MessageReceived;

            Caller.Info.InfoReceived += Caller_InfoReceived;

            Caller.Transfer.AttendedTransferRequested += Caller_AttendedTransferRequest;
            Caller.Transfer.BlindTransferRequested += Caller_BlindTransferRequest;

            Caller.InternalCallStateChanged += Caller_CallStateChanged;
        }

        /// <summary>
        /// Unsubscribes only from caller's events
        /// </summary>
        private void UnsubscribeCallerEvents()
        {
            Caller.Invite.BeginCallIndication -= Caller_BeginCallIndication;
            Caller.Invite.InitialInviteReceived -= Caller_InitialInviteReceived;
            Caller.Invite.ReInviteReceived -= Caller_ReInviteReceived;
            Caller.Invite.InviteResponseReceived -= Caller_InviteResponseReceived;
            Caller.Invite.AckReceived -= Caller_AcknowledgeReceived;

            Caller.Cancel.CancelReceived -= Caller_CancelReceived;

            Caller.Bye.ByeReceived -= Caller_ByeReceived;

            Caller.Message.MessageReceived -= Caller_MessageReceived;

            Caller.Info.InfoReceived -= Caller_InfoReceived;

            Caller.Transfer.AttendedTransferRequested -= Caller_AttendedTransferRequest;
            Caller.Transfer.BlindTransferRequested -= Caller_BlindTransferRequest;

            Caller.InternalCallStateChanged -= Caller_CallStateChanged;
        }

        /// <summary>
        /// Subscribes only to callee's events
        /// </summary>
        private void SubscribeCalleeEvents()
        {
            // The callee leg has no initial INVITE or CANCEL subscription; those are handled only
            // on the caller leg.
            Callee.Invite.BeginCallIndication += Callee_BeginCallIndication;
            Callee.Invite.ReInviteReceived += Callee_ReInviteReceived;
            Callee.Invite.InviteResponseReceived += Callee_InviteResponseReceived;
            Callee.Invite.AckReceived += Callee_AcknowledgeReceived;

            Callee.Bye.ByeReceived += Callee_ByeReceived;

            Callee.Message.MessageReceived += Callee_MessageReceived;

            Callee.Info.InfoReceived += Callee_InfoReceived;
            Callee.Transfer.AttendedTransferRequested += Callee_AttendedTransferRequest;
            Callee.Transfer.BlindTransferRequested += Callee_BlindTransferRequest;

            Callee.InternalCallStateChanged += Callee_CallStateChanged;
        }

        /// <summary>
        /// Unsubscribes only from callee's events
        /// </summary>
        private void UnsubscribeCalleeEvents()
        {
            Callee.Invite.BeginCallIndication -= Callee_BeginCallIndication;
            Callee.Invite.ReInviteReceived -= Callee_ReInviteReceived;
            Callee.Invite.InviteResponseReceived -= Callee_InviteResponseReceived;
            Callee.Invite.AckReceived -= Callee_AcknowledgeReceived;

            Callee.Bye.ByeReceived -= Callee_ByeReceived;

            Callee.Message.MessageReceived -= Callee_MessageReceived;

            Callee.Info.InfoReceived -= Callee_InfoReceived;
            Callee.Transfer.AttendedTransferRequested -= Callee_AttendedTransferRequest;
            Callee.Transfer.BlindTransferRequested -= Callee_BlindTransferRequest;

            Callee.InternalCallStateChanged -= Callee_CallStateChanged;
        }

        /// <summary>
        ///  Subscribes to the events coming from the endpoints.
        /// </summary>
        public void SubscribeToEvents()
        {
            // Subscribe and unsubscribe must stay symmetric; a handler left attached keeps this
            // object alive and receives events after the call ends.
            SubscribeCallerEvents();
            SubscribeCalleeEvents();
        }

        /// <summary>
        /// Unsubscribes from the events
        /// </summary>
        public void UnsubscribeFromEvents()
        {
            UnsubscribeCallerEvents();
            UnsubscribeCalleeEvents();
        }

        /// <summary>
        /// Maps session states onto event states; all hold variants and a failed transfer go back
        /// to the in-call handling, and unlisted states leave the handler unchanged.
        /// </summary>
        internal void ChangeState(SessionState state)
        {
            switch (state)
            {
                case SessionState.Setup:
                    ChangeEventState(P2PEventStates.Setup);
                    break;
                case SessionState.TransferSetup:
                    ChangeEventState(P2PEventStates.TransferSetup);
                    break;
                case SessionState.InCall:
                case SessionState.CalleeOnHold:
                case SessionState.CallerOnHold:
                case SessionState.OnHold:
                case SessionState.OnHoldInactive:
                case SessionState.TransferFailed:
                    ChangeEventState(P2PEventStates.InCall);
                    break;
                case SessionState.TransferRequested:
                case SessionState.Transferring:
                    ChangeEventState(P2PEventStates.Transfer);
                    break;
            }
        }

        internal void ChangeEventState(P2PEventStates state, CallParty startWith = CallParty.Caller)
        {
            LogManager.LogWithCode(_logger, (int)PBXMessages.Session_CurrentState, state, startWith);
            // PBX re-INVITE and third-party hold or unhold always get a fresh dedicated handler,
            // replacing the current one.
            if (state == P2PEventStates.PBXReInvite || state == P2PEventStates.ThirdPartyHold)
            {
                _eventStateHandler = new PBXReInviteEventStateHandler(_session, Caller, Callee, _sendErrorResponse, _sync, state, startWith);
                return;
            }
            if (state == P2PEventStates.ThirdPartyUnhold)
            {
                _eventStateHandler = new ThirdPartyUnholdEventStateHandler(_session, Caller, Callee, _sendErrorResponse, _sync, state, startWith);
                return;
            }

            // An ordinary handler is advanced in place; after one of the special handlers a new
            // ordinary handler is built, so the special one is never reused for normal states.
            if (_eventStateHandler != null && _eventStateHandler.State != P2PEventStates.PBXReInvite && _eventStateHandler.State != P2PEventStates.ThirdPartyHold && _eventStateHandler.State != P2PEventStates.ThirdPartyUnhold)
            {
                _eventStateHandler.ChangeStates(state);
                return;
            }
            _eventStateHandler = new SessionEventStateHandler(_session, Caller, Callee, _sendErrorResponse, _sync, state, startWith);
        }

        #region Server-Callee
        /// <summary>
        ///  Event arrives when the server receives an a response to an INVITE sent by the server to the callee.
        /// </summary>
        private void Callee_InviteResponseReceived(object sender, InviteResponseArgs e)
        {
            LogEnterMethod(string.Format("Response {0} received from callee.", e.StatusCode));
            // Status ranges: below 200 provisional, 200 to 299 success, 300 to 399 redirection,
            // 400 and above failure.
            if (e.StatusCode < 200)
            {
                // Under the session lock: a 2xx handled at the same time on another thread sets
                // the session in call only after this has set it ringing.
                lock (_sync)
                    CalleeState.OnProvisonalResponseReceived(e);
            }
            else if (e.StatusCode < 300)
            {
                Callee_OKResponseReceived(e);
            }
            else if (e.StatusCode < 400)
            {
                CalleeState.OnRedirectionResponseReceived(e);
            }
            else    // Request Failure and Globla Failure
            {
                CalleeState.OnFailureResponseReceived(e);
            }
            LogExitMethod(string.Format("Response {0} received from callee.", e.StatusCode));
        }

        /// <summary>
        ///  Event arrives when the server receives an OK answer to an INVITE sent by the server to the callee.
        /// </summary>
        private void Callee_OKResponseReceived(InviteResponseArgs e)
        {
            LogEnterMethod("Response 200 received from callee.");
            CalleeState.OnOKResponseReceived(e);
            LogExitMethod("Response 200 received from callee.");
        }

        private void Callee_AcknowledgeReceived(object sender, AckArgs e)
        {
            LogEnterMethod("ACK received from callee.");
            CalleeState.OnACKReceived(e);
            LogExitMethod("ACK received from callee.");
        }

        /// <summary>
        /// Re-INVITEs go to the session, not the state handler, so the session decides how to carry
        /// them to the other leg.
        /// </summary>
        private void Callee_ReInviteReceived(object sender, InviteArgs e)
        {
            LogEnterMethod("Re-INVITE received from callee.");
            _session.OnReInviteRequested(CallParty.Callee, Callee, e, false);
            LogExitMethod("Re-INVITE received from callee.");
        }

        public void Callee_SendSessionModificationRequest(InviteArgs e)
        {
            CalleeState.SessionModificationRequested(Callee, e);
        }

        private void Callee_MessageReceived(object sender, InstantMessage e)
        {
            LogEnterMethod("MESSAGE received from callee.");
            CalleeState.OnMessageReceived(sender, e);
            LogExitMethod("MESSAGE received from callee.");
        }

        private void Callee_InfoReceived(object sender, InfoRequestArgs e)
        {
            LogEnterMethod("INFO received from callee.");
            CalleeState.OnInfoReceived(sender, e);
            LogExitMethod("INFO received from callee.");
        }

        private void Callee_ByeReceived(object sender, ByeRequestArgs e)
        {
            LogEnterMethod("BYE received from callee.");
            CalleeState.OnByeReceived(e);
            LogExitMethod("BYE received from callee.");
        }

        private void Callee_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            CalleeState.CallStateChanged(e);
        }

        /// <summary>
        /// When the callee leg starts a call indication, it is given the caller's SIP details so
        /// each leg sees the other party.
        /// </summary>
        private void Callee_BeginCallIndication(object sender, EventArgs e)
        {
            var info = Caller.GetSIPInfo();
            Callee.Invite.BeginIncomingCall(info);
        }

        private void Callee_BlindTransferRequest(object sender, BlindTransferArgs e)
        {
            LogEnterMethod("Blind transfer request received from callee.");
            CalleeState.OnBlindTransferRequest(sender, e);
            LogExitMethod("Blind transfer request received from callee.");
        }

        private void Callee_AttendedTransferRequest(object sender, AttendedTransferArgs e)
        {
            LogEnterMethod("Attended transfer request received from callee.");
            CalleeState.OnAttendedTransferRequest(sender, e);
            LogExitMethod("Attended transfer request received from callee.");
        }
        #endregion

        #region Server-Caller
        /// <summary>
        ///  Event arrives when an INVITE is received from the caller on the current call.
        /// </summary>
        private void Caller_ReInviteReceived(object sender, InviteArgs e)
        {
            LogEnterMethod("Re-INVITE received from caller.");
            _session.OnReInviteRequested(CallParty.Caller, Caller, e, false);
            LogExitMethod("Re-INVITE received from caller.");
        }

        public void Caller_SendSessionModificationRequest(InviteArgs e)
        {
            CallerState.SessionModificationRequested(Caller, e);
        }

        /// <summary>
        ///  Event arrives when a response is received from the caller for an INVITE.
        /// </summary>
        private void Caller_InviteResponseReceived(object sender, InviteResponseArgs e)
        {
            LogEnterMethod(string.Format("Response {0} received from caller.", e.StatusCode));
            // Success returns before the exit log, so only failed responses log the exit line.
            if (e.StatusCode < 200)
            {
                CallerState.OnProvisonalResponseReceived(e);
                return;
            }
            if (e.IsSuccessful())
            {
                CallerState.OnOKResponseReceived(e);
                return;
            }

            CallerState.OnFailureResponseReceived(e);
            LogExitMethod(string.Format("Response {0} received from caller.", e.StatusCode));
        }

        /// <summary>
        ///  Event arrives when an ACK received by the Server from the caller.
        /// </summary>
        private void Caller_AcknowledgeReceived(object sender, AckArgs e)
        {
            LogEnterMethod("ACK received from caller.");
            CallerState.OnACKReceived(e);
            LogExitMethod("ACK received from caller.");
        }

        /// <summary>
        ///  Event arrives when an INFO received from the caller.
        /// </summary>
        private void Caller_InfoReceived(object sender, InfoRequestArgs e)
        {
            LogEnterMethod("INFO received from caller.");
            CallerState.OnInfoReceived(sender, e);
            LogExitMethod("INFO received from caller.");
        }

        /// <summary>
        ///  Event arrives when a MESSAGE received from the caller.
        /// </summary>
        private void Caller_MessageReceived(object sender, InstantMessage e)
        {
            LogEnterMethod("MESSAGE received from caller.");
            CallerState.OnMessageReceived(sender, e);
            LogExitMethod("MESSAGE received from caller.");
        }

        /// <summary>
        ///  Event arrives only once when an INVITE is received from abother endpoint destined for the server.
        /// </summary>
        private void Caller_InitialInviteReceived(object sender, InviteArgs e)
        {
            LogEnterMethod("Initial INVITE received from caller.");
            CallerState.OnInitialInviteReceived(e);
            LogExitMethod("Initial INVITE received from caller.");
        }

        /// <summary>
        ///  Event arrives when a CANCEL received from the caller to the server.
        /// </summary>
        private void Caller_CancelReceived(object sender, CancelRequestArgs e)
        {
            LogEnterMethod("CANCEL received from caller.");
            CallerState.OnCancelReceived(e);
            LogExitMethod("CANCEL received from caller.");
        }

        /// <summary>
        ///  Event arrives when a BYE received from the caller to the server.
        /// </summary>
        private void Caller_ByeReceived(object sender, ByeRequestArgs e)
        {
            LogEnterMethod("BYE received from caller.");
            CallerState.OnByeReceived(e);
            LogExitMethod("BYE received from caller.");
        }

        private void Caller_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            CallerState.CallStateChanged(e);
        }

        private void Caller_BeginCallIndication(object sender, EventArgs e)
        {
            var info = Callee.GetSIPInfo();
            Caller.Invite.BeginIncomingCall(info);
        }

        private void Caller_BlindTransferRequest(object sender, BlindTransferArgs e)
        {
            LogEnterMethod("Blind transfer request received from caller.");
            CallerState.OnBlindTransferRequest(sender, e);
            LogExitMethod("Blind transfer request received from caller.");
        }

        private void Caller_AttendedTransferRequest(object sender, AttendedTransferArgs e)
        {
            LogEnterMethod("Attended transfer request received from caller.");
            CallerState.OnAttendedTransferRequest(sender, e);
            LogExitMethod("Attended transfer request received from caller.");
        }
        #endregion

        internal void ThirdPartyHold()
        {
            // Switching the handler and starting it happen under the shared lock, so no event is
            // handled by a half-replaced handler.
            lock (_sync)
            {
                ChangeEventState(P2PEventStates.ThirdPartyHold, CallParty.Caller);
                _eventStateHandler.Start();
            }
        }

        internal void ThirdPartyUnhold()
        {
            lock (_sync)
            {
                ChangeEventState(P2PEventStates.ThirdPartyUnhold, CallParty.Caller);
                _eventStateHandler.Start();
            }
        }

        internal void SendPBXReInvite(CallParty startWith)
        {
            lock (_sync)
            {
                ChangeEventState(P2PEventStates.PBXReInvite, startWith);
                _eventStateHandler.Start();
            }
        }


        protected void LogEnterMethod(string message)
        {
            LogManager.LogWithCode(_logger, (int)PBXMessages.Session_EnterEvents, message);
        }

        protected void LogExitMethod(string message)
        {
            LogManager.LogWithCode(_logger, (int)PBXMessages.Session_ExitEvents, message);
        }
        /// <summary>
        /// Starts whichever handler is current; this lock is not taken here.
        /// </summary>
        internal void Start()
        {
            _eventStateHandler.Start();
        }
    }
}
