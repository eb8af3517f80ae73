/*
 * Server-side leg of a peer-to-peer session call that forwards each SIP event of its call to the
 * current InitialCallEventState, logging entry and exit around most forwards. The state object is
 * supplied by SetState and can be swapped while the leg lives, so how an event is handled depends
 * on which state was set last. Base leg events and the call's internal state changes are attached
 * by SubscribeToEvents and detached by UnsubscribeFromEvents. Info, message and transfer responses
 * and transfer state changes are accepted and ignored.
 */
using System;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    class ServerSessionCallLeg : AbstractCallLeg
    {
        private Ozeki.Common.ILog _logger;
        /// <summary>
        /// The constructor leaves this null, so SetState must run before the first event arrives.
        /// </summary>
        private InitialCallEventState _eventState;

        public ServerSessionCallLeg(string sessionID, CallParty callParty, ISessionCall call, ISessionCall other)
            : base(call, other)
        {
            // The logger name joins prefix, session ID, sub-session type and party with dots; for
            // example, session abc and party Caller give PBX.Session.abc.P2P.Caller.
            _logger = LogManager.GetLogger(String.Format("{0}.{1}.{2}.{3}", "PBX.Session", sessionID, SubSessionType.P2P, callParty));
        }

        /// <summary>
        /// Adds the internal call state subscription after the base subscriptions;
        /// UnsubscribeFromEvents removes the same handler, so the two must stay paired.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            Call.InternalCallStateChanged += Call_CallStateChanged;
        }

        public override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            Call.InternalCallStateChanged -= Call_CallStateChanged;
        }

        #region Call Events

        protected override void Call_InitialInviteReceived(object sender, InviteArgs e)
        {
            LogEnterMethod("Initial INVITE received.");
            _eventState.OnInitialInviteReceived(e);
            LogExitMethod("In-dialog OK received.");
        }

        protected override void Call_CancelReceived(object sender, CancelRequestArgs e)
        {
            LogEnterMethod("CANCEL received.");
            _eventState.OnCancelReceived(e);
            LogExitMethod("CANCEL received.");
        }

        protected override void Call_AckReceived(object sender, AckArgs e)
        {
            LogEnterMethod("ACK received.");
            _eventState.OnACKReceived(e);
            LogExitMethod("ACK received.");
        }

        /// <summary>
        /// Routes by status class: below 200 is provisional, 200 to 299 is success, 300 to 399 is
        /// redirection, and 400 or above is failure. For example, 180 goes to the provisional
        /// handler and 486 to the failure handler.
        /// </summary>
        protected override void Call_InviteResponseReceived(object sender, InviteResponseArgs e)
        {
            LogEnterMethod(String.Format("Response {0} received.", e.StatusCode));
            if (e.StatusCode < 200)
            {
                _eventState.OnProvisonalResponseReceived(e);
                return;
            }
            else if (e.StatusCode < 300)
            {
                _eventState.OnOKResponseReceived(e);
                return;
            }
            else if (e.StatusCode < 400)
            {
                _eventState.OnRedirectionResponseReceived(e);
                return;
            }
            else
            {
                _eventState.OnFailureResponseReceived(e);
            }
            LogExitMethod(String.Format("Response {0} received.", e.StatusCode));
        }

        /// <summary>
        /// A re-INVITE is only logged here and is not passed to the state.
        /// </summary>
        protected override void Call_ReInviteReceived(object sender, InviteArgs e)
        {
            LogEnterMethod("Re-INVITE received.");
            LogExitMethod("Re-INVITE received.");
        }

        protected override void Call_ByeReceived(object sender, ByeRequestArgs e)
        {
            LogEnterMethod("BYE received.");
            _eventState.OnByeReceived(e);
            LogExitMethod("BYE received.");
        }

        protected override void Call_InfoReceived(object sender, InfoRequestArgs e)
        {
            LogEnterMethod("INFO received.");
            _eventState.OnInfoReceived(sender, e);
            LogExitMethod("INFO received.");
        }

        protected override void Call_InfoResponseReceived(object sender, SIPInfoResponse e)
        {
        }

        protected override void Call_MessageReceived(object sender, InstantMessage e)
        {
            LogEnterMethod("MESSAGE received");
            _eventState.OnMessageReceived(sender, e);
            LogExitMethod("MESSAGE received");
        }

        protected override void Call_MessageResponseReceived(object sender, SIPInstantMessageResult e)
        {
        }

        protected override void Call_BlindTransferRequested(object sender, BlindTransferArgs e)
        {
            LogEnterMethod("Blind transfer request received.");
            _eventState.OnBlindTransferRequest(sender, e);
            LogExitMethod("Blind transfer request received.");
        }

        protected override void Call_AttendedTransferRequested(object sender, AttendedTransferArgs e)
        {
            LogEnterMethod("Attended transfer request received.");
            // A transfer request without a target is rejected with 403 and never reaches the
            // state.
            if (e.Target == null)
            {
                Call.Transfer.RejectTransfer(403);
                LogExitMethod("Attended transfer request received.");
            }
            else
            {
                _eventState.OnAttendedTransferRequest(sender, e);
                LogExitMethod("Attended transfer request received.");
            }
        }

        protected override void Call_TransferResponseReceived(object sender, TransferResponseArgs e)
        {
        }

        protected override void Call_TransferStateChanged(object sender, TransferStateChangedEventArgs e)
        {
        }

        #endregion

        #region Call Methods

        /// <summary>
        /// Replaces the state that receives every later event; the previous state gets no further
        /// calls from this leg.
        /// </summary>
        public void SetState(InitialCallEventState state)
        {
            _eventState = state;
        }

        #endregion

        #region Call Callbacks
        /// <summary>
        /// Forwards internal call state changes to the current state object.
        /// </summary>
        private void Call_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            _eventState.CallStateChanged(e);
        }
        #endregion

        /// <summary>
        /// Entry and exit are logged with the fixed codes 85052 and 85053.
        /// </summary>
        protected void LogEnterMethod(string message)
        {
            _logger.LogWithCode(85052, message);
        }

        protected void LogExitMethod(string message)
        {
            _logger.LogWithCode(85053, message);
        }
    }
}
