/*
 * Runs one call session between a caller leg and a callee leg, driving signalling through a
 * CallEventsBase helper rather than carrying media itself. Public entry points take the shared
 * Sync lock, log a code, check the session state and then forward to the call-events helper or to
 * the legs' Cancel and Bye objects. Start must run first, from the Created state: it arms an
 * optional ring timer and picks the setup state. Every later state change goes through
 * SetSessionState, which stops the ring timer, maps error codes, updates the helper and then the
 * base class. Close and CloseWithHangUp end the session by unsubscribing events and disposing the
 * timer.
 */
using System.Timers;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public class P2PSessionImpl : SessionAbstract
    {
        /// <summary>
        /// One-shot ring timeout created by Start; null when RingTime is 0 or after CloseTimer has
        /// disposed it.
        /// </summary>
        private Timer _ringTimer;
        /// <summary>
        /// Guard flag that makes subscribe and unsubscribe idempotent, so the helper is never
        /// subscribed twice or unsubscribed when it is not subscribed.
        /// </summary>
        private bool _isSubscribedEvents;
        /// <summary>
        /// Signalling helper built in the constructor; hold, re-invite, state changes and start are
        /// all forwarded to it.
        /// </summary>
        private CallEventsBase _callEvents;

        public override bool Hold()
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85008);
                // Hold is refused unless the session is in call, and the refusal is logged and
                // reported as false.
                if (!SessionStateEx.IsInCall(SessionState))
                {
                    LogManager.LogWithCode(Logger, 85064, "Call is not in InCall state");
                    return false;
                }

                _callEvents.ThirdPartyHold();
                return true;
            }
        }

        public override bool Unhold()
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85009);
                // Only an OnHold session can be resumed, so unhold is refused from any other
                // state.
                if (SessionState != SessionState.OnHold)
                {
                    LogManager.LogWithCode(Logger, 85065, "Not in hold state");
                    return false;
                }

                _callEvents.ThirdPartyUnhold();
                return true;
            }
        }

        public override void SubscribeToEvents()
        {
            lock (Sync)
            {
                if (_isSubscribedEvents)
                    return;

                _isSubscribedEvents = true;
                _callEvents.SubscribeToEvents();
            }
        }

        public override void UnsubscribeFromEvents()
        {
            lock (Sync)
            {
                if (!_isSubscribedEvents)
                    return;

                _isSubscribedEvents = false;
                _callEvents.UnsubscribeFromEvents();
            }
        }

        public override void OnReInviteRequested(CallParty callParty, ISessionCall sender, InviteArgs args,
            bool ignoreReInviteFinished)
        {
            lock (Sync)
            {
                // Re-invite requests from a leg are passed up to the owning session under the same
                // lock.
                UpperSession.OnReInviteRequested(callParty, sender, args, ignoreReInviteFinished);
            }
        }

        public override void SendReInvite(CallParty side, ISessionCall sender, InviteArgs args)
        {
            // Any side other than Caller, including All, is sent as a callee modification request.
            if (side == CallParty.Caller)
                _callEvents.Caller_SendSessionModificationRequest(args);
            else
                _callEvents.Callee_SendSessionModificationRequest(args);
        }

        public override void SendPBXReInvite(CallParty startWith)
        {
            // A PBX re-invite outside an in-call state is dropped without logging.
            if (!SessionState.IsInCall())
                return;

            _callEvents.SendPBXReInvite(startWith);
        }

        public override bool ConnectAudioReceiver(CallParty side, IAudioReceiver receiver)
        {
            // Media endpoints are not attached in this session type, so every connect and
            // disconnect call reports false and changes nothing.
            return false;
        }

        public override bool DisconnectAudioReceiver(CallParty side, IAudioReceiver receiver)
        {
            return false;
        }

        public override bool ConnectAudioSender(CallParty side, IAudioSender sender)
        {
            return false;
        }

        public override bool DisconnectAudioSender(CallParty side, IAudioSender sender)
        {
            return false;
        }

        public override bool ConnectVideoReceiver(CallParty side, IVideoReceiver receiver)
        {
            return false;
        }

        public override bool DisconnectVideoReceiver(CallParty side, IVideoReceiver receiver)
        {
            return false;
        }

        public override void ThirdPartyRedirection(RedirectionInfo redirectionInfo)
        {
            LogManager.LogWithCode(Logger, 85033, redirectionInfo);
            // The callee is cancelled before the redirection is reported to the base class.
            Callee.Cancel.SendCancel();
            OnRedirected(redirectionInfo);
        }

        public override void Close()
        {
            lock (Sync)
            {
                // Monitor locks are re-entrant, so these nested calls that take Sync again do not
                // block when Close is called from CloseWithHangUp.
                UnsubscribeFromEvents();
                CloseTimer();
            }
        }

        public override void CloseWithHangUp()
        {
            lock (Sync)
            {
                // A session that has already ended is not hung up a second time, so no extra
                // Cancel or Bye is sent.
                if (SessionState.IsSessionEnded())
                    return;

                LogManager.LogWithCode(Logger, 85013);
                Close();

                // A callee that is still ringing has no dialog to end, so it gets a Cancel while
                // the caller gets a Bye and the state becomes Cancelled; otherwise both legs get a
                // Bye and the state becomes Aborted.
                if (Callee.CallState.IsRinging())
                {
                    Callee.Cancel.SendCancel();
                    Caller.Bye.SendBye();
                    SetSessionState(SessionState.Cancelled);
                }
                else
                {
                    Caller.Bye.SendBye();
                    Callee.Bye.SendBye();
                    SetSessionState(SessionState.Aborted);
                }
            }
        }

        public override void AcceptTransfer()
        {
            lock (Sync)
            {
                if (Transfer != null)
                {
                    LogManager.LogWithCode(Logger, 85024);
                    // The state only moves to Transferring when the transfer object accepts; a
                    // linked attended session is forced onto the same transfer first.
                    if (Transfer.AcceptTransfer(true))
                    {
                        LogManager.LogWithCode(Logger, 85054);
                        if (AttendedSession != null) AttendedSession.ForceTransfer(Transfer);
                        SetSessionState(SessionState.Transferring);
                    }
                }
                else
                {
                    LogManager.LogWithCode(Logger, 85055);
                }
            }
        }

        public override void RejectTransfer()
        {
            lock (Sync)
            {
                if (Transfer != null)
                {
                    LogManager.LogWithCode(Logger, 85025);
                    Transfer.RejectTransfer(true);
                }
            }
        }

        public override void NotifyTransferState(TransferState transferState)
        {
            lock (Sync)
            {
                if (Transfer != null)
                {
                    LogManager.LogWithCode(Logger, 85026, transferState);
                    // The type is read before the notification so the check below sees the type
                    // the transfer had when this state arrived.
                    var lastType = Transfer.TransferType;
                    Transfer.NotifyTransferState(transferState, true);

                    // Only a failed attended transfer puts the session into Error; failed
                    // transfers of other types leave the state as it is.
                    if (transferState.IsTransferFailed() && lastType == TransferType.AttendedTransfer)
                    {
                        SetSessionState(SessionState.Error);
                    }
                }
            }
        }

        public override void ForceTransfer(Transfer transfer)
        {
            lock (Sync)
            {
                // A transfer that already exists is kept, and the forced one is ignored.
                if (Transfer == null)
                {
                    ISessionCall transferor;
                    ISessionCall transferee;
                    // The transferor is the leg whose owner extension matches the transfer's
                    // transferor. If neither leg matches, an attended transfer targeting the
                    // callee makes the caller the transferor, any other target makes the callee
                    // the transferor, and non-attended transfers default to the caller.
                    if (Callee.Owner.ExtensionID == transfer.Transferor.Owner.ExtensionID)
                    {
                        transferor = Callee;
                        transferee = Caller;
                    }
                    else if (Caller.Owner.ExtensionID == transfer.Transferor.Owner.ExtensionID)
                    {
                        transferor = Caller;
                        transferee = Callee;
                    }
                    else
                    {
                        var attTransfer = transfer as AttendedTransfer;
                        if (attTransfer != null)
                        {
                            if (attTransfer.TargetParty == CallParty.Callee)
                            {
                                transferor = Caller;
                                transferee = Callee;
                            }
                            else
                            {
                                transferor = Callee;
                                transferee = Caller;
                            }
                        }
                        else
                        {
                            transferor = Caller;
                            transferee = Callee;
                        }
                    }

                    Transfer = new Transfer(transferor, transferee, this);
                    if (Transfer.AcceptTransfer(true))
                        SetSessionState(SessionState.Transferring);
                }
            }
        }

        public override void Start()
        {
            lock (Sync)
            {
                // Start runs only once, from Created; calls in any other state return without
                // effect.
                if (SessionState != SessionState.Created)
                    return;

                // A leg that has already ended makes the session end immediately with the matching
                // hung-up state, and no timer or signalling is started.
                if (Callee.CallState.IsCallEnded())
                {
                    LogManager.LogWithCode(Logger, 85049, "Callee");
                    SetSessionState(SessionState.CalleeHungUp);
                    return;
                }

                if (Caller.CallState.IsCallEnded())
                {
                    LogManager.LogWithCode(Logger, 85049, "Caller");
                    SetSessionState(SessionState.CallerHungUp);
                    return;
                }

                // RingTime is in seconds and the timer interval in milliseconds, so a RingTime of
                // 30 gives 30000; AutoReset false makes the timer fire at most once.
                if (MainSessionVariables.RingTime != 0)
                {
                    _ringTimer = new Timer
                    {
                        Interval = MainSessionVariables.RingTime*1000,
                        AutoReset = false,
                    };
                    _ringTimer.Elapsed += RingTimer_Elapsed;
                    _ringTimer.Start();
                }

                // With both legs in call, or the caller in call or forwarding, the session starts
                // as a transfer setup; otherwise it is a fresh call setup.
                if (Callee.CallState.IsInCall() && Caller.CallState.IsInCall())
                {
                    LogManager.LogWithCode(Logger, 85046);
                    SetSessionState(SessionState.TransferSetup);
                }
                else if (Caller.CallState.IsInCall() || Caller.CallState == CallState.Forwarding)
                {
                    LogManager.LogWithCode(Logger, 85047);
                    SetSessionState(SessionState.TransferSetup);
                }
                else
                {
                    LogManager.LogWithCode(Logger, 85048);
                    SetSessionState(SessionState.Setup);
                }

                // The helper is started last, after the state has been chosen and the timer armed.
                _callEvents.Start();
            }
        }

        public override void SetSessionState(SessionState newState, int statusCode = 0, string reasonPhrase = null)
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85030, SessionState, newState);
                // The ring timeout matters only while setting up or ringing, so moving to any
                // other state disposes it.
                if (!newState.IsSetup() && !newState.IsRinging())
                {
                    CloseTimer();
                }

                if (newState == SessionState.Error)
                {
                    // Error is refined by SIP status code: 404 becomes NotFound, 480, 486 and 600
                    // become Busy, and any other code, including the default 0, stays Error.
                    switch (statusCode)
                    {
                        case 404:
                            newState = SessionState.NotFound;
                            break;
                        case 480:
                        case 486:
                        case 600:
                            newState = SessionState.Busy;
                            break;
                    }
                }

                // The helper sees the mapped state before the base class records it.
                _callEvents.ChangeState(newState);
                base.SetSessionState(newState, statusCode, reasonPhrase);
                // Reaching InCall without a media description on either leg hangs the session up;
                // this calls back into SetSessionState under the same re-entrant lock.
                if (newState == SessionState.InCall)
                {
                    if (Caller.MediaDescription == null)
                    {
                        LogManager.LogWithCode(Logger, 85061, "Caller");
                        CloseWithHangUp();
                        return;
                    }

                    if (Callee.MediaDescription == null)
                    {
                        LogManager.LogWithCode(Logger, 85061, "Callee");
                        CloseWithHangUp();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike SetSessionState, this writes the state directly: no timer is closed, no error
        /// codes are mapped and the base class logic does not run.
        /// </summary>
        public override void UpdateSessionState(SessionState newState)
        {
            lock (Sync)
            {
                _callEvents.ChangeState(newState);
                SessionState = newState;
            }
        }

        public P2PSessionImpl(SubSessionType sessionType, ISessionCall caller, ISessionCall callee,
            IUpperSession mainSession, SessionDependencies dependencies, SessionVariables sessionVariables,
            bool sendErrorResponse, SessionState initialSessinState = SessionState.Created)
            : base(
                sessionType, caller, callee, mainSession, dependencies, sessionVariables, initialSessinState)
        {
            // The helper is given the session ID of the upper session and sessionVariables.Sync as
            // its lock object.
            _callEvents = new CallEventsBase(mainSession.SessionID, caller, callee, this, sendErrorResponse,
                sessionVariables.Sync);
            SessionCreationMode = UpperSession.SessionCreationMode;
        }

        /// <summary>
        /// Runs on a timer thread when the ring timeout passes: the callee is cancelled and the
        /// session is marked NotAnswered.
        /// </summary>
        private void RingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85045);
                Callee.Cancel.SendCancel();
                SetSessionState(SessionState.NotAnswered);
            }
        }

        /// <summary>
        /// Detaches the handler before stopping and disposing, so a tick already queued does not
        /// call RingTimer_Elapsed; it does nothing when no timer exists.
        /// </summary>
        private void CloseTimer()
        {
            if (_ringTimer != null)
            {
                _ringTimer.Elapsed -= RingTimer_Elapsed;
                _ringTimer.Stop();
                _ringTimer.Dispose();
                _ringTimer = null;
                LogManager.LogWithCode(Logger, 85050);
            }
        }
    }
}
