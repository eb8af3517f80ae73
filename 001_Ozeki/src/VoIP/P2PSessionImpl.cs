/*
 * Runs a peer-to-peer sub-session that bridges a caller leg and a callee leg and relays their
 * signalling, so every audio and video connect or disconnect request returns false. Start checks
 * both legs, arms an optional ring timer and chooses the Setup or TransferSetup phase, then starts
 * the call-event machinery in _callEvents. The event states report back through SetSessionState,
 * which maps failure codes, closes the timer and hangs up if a leg has no media once the call is
 * connected. Hold, unhold, transfers and re-INVITEs are handed to _callEvents or to the upper
 * session. Most methods that change state take the shared Sync lock, which the timer callback also
 * takes.
 */
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public class P2PSessionImpl : SessionAbstract
    {
        /// <summary>
        /// Created only when the configured ring time is non-zero. It is released through
        /// CloseTimer.
        /// </summary>
        private System.Timers.Timer _ringTimer;
        /// <summary>
        /// Guards against subscribing twice or unsubscribing when nothing was subscribed.
        /// </summary>
        private bool _isSubscribedEvents;
        /// <summary>
        /// Holds the per-leg event states. Every state change and hold request is passed through
        /// it.
        /// </summary>
        private CallEventsBase _callEvents;

        public P2PSessionImpl(SubSessionType sessionType, ISessionCall caller, ISessionCall callee, IUpperSession mainSession, SessionDependencies dependencies, SessionVariables sessionVariables, bool sendErrorResponse, SessionState initialSessinState = SessionState.Created) : base(sessionType, caller, callee, mainSession, dependencies, sessionVariables, initialSessinState)
        {
            // Both the session and the event machinery share sessionVariables.Sync, so callbacks
            // from either side run under the same lock.
            _callEvents = new CallEventsBase(mainSession.SessionID, caller, callee, this, sendErrorResponse, sessionVariables.Sync);
            SessionCreationMode = UpperSession.SessionCreationMode;
        }


        /// <summary>
        /// Runs once on a timer thread when the callee has not answered in time, which is why it
        /// takes the lock. It cancels the callee and marks the session NotAnswered; that state
        /// change also closes the timer.
        /// </summary>
        private void RingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85045);
                Callee.Cancel.SendCancel();
                SetSessionState(SessionState.NotAnswered, 0, null);
            }
        }

        /// <summary>
        /// Unhooks the handler before stopping and disposing the timer, so a pending tick cannot
        /// reach a released timer. Calling it twice is harmless because the field is set to null.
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

        public override void Start()
        {
            lock (Sync)
            {
                // Start has an effect only once, from the Created state; any later call returns
                // without doing anything.
                if (SessionState != SessionState.Created)
                    return;

                // The callee is checked first, so if both legs have already ended, the session
                // reports CalleeHungUp.
                if (CallStateEx.IsCallEnded(Callee.CallState))
                {
                    LogManager.LogWithCode(Logger, 85049, ["Callee"]);
                    SetSessionState(SessionState.CalleeHungUp);
                    return;
                }
                
                if (CallStateEx.IsCallEnded(Caller.CallState))
                {
                    LogManager.LogWithCode(Logger, 85049, ["Caller"]);
                    SetSessionState(SessionState.CallerHungUp);
                    return;
                }

                // RingTime is given in seconds. For example, 30 gives an Interval of 30000 ms, and
                // AutoReset false makes the timer fire only once.
                if (MainSessionVariables.RingTime != 0)
                {
                    _ringTimer = new System.Timers.Timer
                    {
                        Interval = MainSessionVariables.RingTime * 1000,
                        AutoReset = false,
                    };
                    _ringTimer.Elapsed += RingTimer_Elapsed;
                    _ringTimer.Start();
                }

                // When both legs are already connected, or the caller is connected or being
                // forwarded, the session joins an existing call as a transfer. Otherwise it is a
                // fresh setup.
                if (CallStateEx.IsInCall(Callee.CallState) && CallStateEx.IsInCall(Caller.CallState))
                {
                    LogManager.LogWithCode(Logger, 85046);
                    SetSessionState(SessionState.TransferSetup);
                }
                else if (CallStateEx.IsInCall(Caller.CallState) || Caller.CallState == CallState.Forwarding)
                {
                    LogManager.LogWithCode(Logger, 85047);
                    SetSessionState(SessionState.TransferSetup);
                }
                else
                {
                    LogManager.LogWithCode(Logger, 85048);
                    SetSessionState(SessionState.Setup);
                }

                // The event states are started only after the phase above has been set, so they
                // begin in the matching states.
                _callEvents.Start();
            }
        }


        public override void SetSessionState(SessionState newState, int statusCode = 0, string reasonPhrase = null)
        {
            lock (Sync)
            {
                // Every transition is logged with both the old and the new state.
                LogManager.LogWithCode(Logger, 85030, [SessionState, newState]);

                // Clear timer
                if (!SessionStateEx.IsSetup(newState) && !SessionStateEx.IsRinging(newState))
                {
                    CloseTimer();
                }

                // Correctly handle error cases
                if (newState == SessionState.Error)
                {
                    // Failure codes are turned into more specific states. 404 becomes NotFound,
                    // 480, 486 and 600 become Busy, and every other code stays Error.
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

                // Set state
                _callEvents.ChangeState(newState);
                base.SetSessionState(newState, statusCode, reasonPhrase);

                // Check whether media is still active
                if (newState == SessionState.InCall)
                {
                    if (Caller.MediaDescription == null)
                    {
                        LogManager.LogWithCode(Logger, 85061, ["Caller"]);
                        CloseWithHangUp();
                        return;
                    }

                    if (Callee.MediaDescription == null)
                    {
                        LogManager.LogWithCode(Logger, 85061, ["Callee"]);
                        CloseWithHangUp();
                    }
                }
            }
        }


        /// <summary>
        /// Unlike SetSessionState, this only switches the event states and stores the new value. It
        /// does not close the timer, map error codes or call the base SetSessionState.
        /// </summary>
        public override void UpdateSessionState(SessionState newState)
        {
            lock (Sync)
            {
                _callEvents.ChangeState(newState);
                SessionState = newState;
            }
        }

        public override bool Hold()
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85008);

                // Only a connected session can be put on third-party hold; otherwise false is
                // returned and nothing changes.
                if (!SessionState.IsInCall())
                {
                    LogManager.LogWithCode(Logger, 85064, ["Call is not in InCall state"]);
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

                // Unhold needs exactly OnHold, so a session in OnHoldInactive returns false.
                if (SessionState != SessionState.OnHold)
                {
                    LogManager.LogWithCode(Logger, 85065, ["Not in hold state"]);
                    return false;
                }

                _callEvents.ThirdPartyUnhold();
                return true;
            }
        }

        public override void AcceptTransfer()
        {
            lock (Sync)
            {
                // Check if there is any transfer request
                if (Transfer != null)
                {
                    LogManager.LogWithCode(Logger, 85024);

                    // Accept transfer on the call
                    if (Transfer.AcceptTransfer(true))
                    {
                        LogManager.LogWithCode(Logger, 85054);
                        if (AttendedSession != null)
                        {
                            AttendedSession.ForceTransfer(Transfer);
                        }

                        SetSessionState(SessionState.Transferring);
                    }
                }
                else
                {
                    // Without a pending transfer this only logs.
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
                    LogManager.LogWithCode(Logger, 85026, [transferState]);
                    // The transfer type is read before the notification, so the check below uses
                    // the type as it was when the update arrived.
                    TransferType type = Transfer.TransferType;
                    // Update Transfer state
                    Transfer.NotifyTransferState(transferState, true);
                    // Only a failed attended transfer puts the session into Error; a failed blind
                    // transfer leaves the session state unchanged.
                    if (TransferStateEx.IsTransferFailed(transferState) &&
                        type == TransferType.AttendedTransfer)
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
                // A transfer is forced only when none is in progress, so a repeated call keeps the
                // existing Transfer.
                if (Transfer == null)
                {
                    ISessionCall tor, tee;
                    // Set Transfor and Transfee call
                    if (Callee.Owner.ExtensionID == transfer.Transferor.Owner.ExtensionID)
                    {
                        tor = Callee;
                        tee = Caller;
                    }
                    else if (Caller.Owner.ExtensionID == transfer.Transferor.Owner.ExtensionID)
                    {
                        tor = Caller;
                        tee = Callee;
                    }
                    else if (transfer is AttendedTransfer attendedTransfer)
                    {
                        if (attendedTransfer.TargetParty == CallParty.Callee)
                        {
                            tor = Caller;
                            tee = Callee;
                        }
                        else
                        {
                            tor = Callee;
                            tee = Caller;
                        }
                    }
                    else
                    {
                        tor = Caller;
                        tee = Callee;
                    }

                    // Create new transfer
                    Transfer = new Transfer(tor, tee, this);

                    // Accept transfer on call
                    if (Transfer.AcceptTransfer(true))
                    {
                        SetSessionState(SessionState.Transferring);
                    }
                }
            }
        }

        public override void OnReInviteRequested(CallParty callParty, ISessionCall sender, InviteArgs args, bool ignoreReInviteFinished)
        {
            lock (Sync)
            {
                // Re-INVITE decisions are left to the upper session, which receives the leg and
                // the request unchanged.
                UpperSession.OnReInviteRequested(callParty, sender, args, ignoreReInviteFinished);
            }
        }

        public override void SendReInvite(CallParty side, ISessionCall sender, InviteArgs args)
        {
            // The request is sent out on the leg named by side, through that leg's event handling.
            if (side == CallParty.Caller)
            {
                _callEvents.Caller_SendSessionModificationRequest(args);
            }
            else
            {
                _callEvents.Callee_SendSessionModificationRequest(args);
            }
        }

        public override void SendPBXReInvite(CallParty startWith)
        {
            // A PBX re-INVITE is only started while the session is connected; in any other state
            // the call is ignored.
            if (!SessionState.IsInCall())
            {
                return;
            }

            _callEvents.SendPBXReInvite(startWith);
        }

        public override void SubscribeToEvents()
        {
            lock (Sync)
            {
                if (_isSubscribedEvents)
                {
                    return;
                }

                _isSubscribedEvents = true;

                _callEvents.SubscribeToEvents();
            }
        }

        public override void UnsubscribeFromEvents()
        {
            lock (Sync)
            {
                if (!_isSubscribedEvents)
                {
                    return;
                }

                _isSubscribedEvents = false;

                _callEvents.UnsubscribeFromEvents();
            }
        }


        /// <summary>
        /// Returns false because media passes between the legs and is not routed through the
        /// session.
        /// </summary>
        public override bool ConnectAudioReceiver(CallParty side, IAudioReceiver receiver)
        {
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

        /// <summary>
        /// Stops event delivery before releasing the timer, so no state handler runs during
        /// teardown. No message is sent to either leg.
        /// </summary>
        public override void Close()
        {
            lock (Sync)
            {
                UnsubscribeFromEvents();
                CloseTimer();
            }
        }

        public override void CloseWithHangUp()
        {
            lock (Sync)
            {
                // A session that has already ended is left alone, so hanging up twice sends
                // nothing more.
                if (SessionState.IsSessionEnded())
                {
                    return;
                }

                LogManager.LogWithCode(Logger, 85013);
                Close();

                // A callee that is still ringing gets CANCEL instead of BYE, and the session ends
                // as Cancelled; otherwise both legs get BYE and it ends as Aborted.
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

        public override void ThirdPartyRedirection(RedirectionInfo redirectionInfo)
        {
            LogManager.LogWithCode(Logger, 85033, [redirectionInfo]);
            // The callee attempt is cancelled before the redirection is reported, so the old
            // target stops ringing.
            Callee.Cancel.SendCancel();
            OnRedirected(redirectionInfo);
        }
    }
}
