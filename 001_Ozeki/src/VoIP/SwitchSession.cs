/*
 * Places one of two sub-sessions, a peer-to-peer one or a relay one, between an upper session and
 * the call parties, and forwards state, media, transfer, redirect, re-invite and hold calls to
 * whichever sub-session is current. The constructor always builds the P2P sub-session and, unless
 * the mode is PreferP2P, also tries to build the relay and select it. In PreferP2P mode,
 * connecting or disconnecting media moves the call to relay, and AutoSwitchSessions can move it
 * either way by comparing the two media descriptions. Switches, transfers, re-invites and holds
 * are queued on the shared scheduler, and their callbacks run under the lock taken from the
 * session variables. State changes from the current sub-session are raised again as this object's
 * SessionStateChanged.
 */
using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    internal class SwitchSession : IUpperSession, IStatefulSession, ISubSession, ISessionMediaConnector
    {
        IUpperSession _upperSession;
        /// <summary>
        /// The current sub-session, either _p2pSession or _relaySession. Every delegated call below
        /// goes to it, so its value decides where media, transfer and hold requests land.
        /// </summary>
        ISubSession _subSession;
        SessionVariables _sessionVariables;
        SessionDependencies _dependencies;
        SessionMode _sessionMode;
        ISessionTaskScheduler _scheduler;
        P2PSessionImpl _p2pSession;
        RelaySession _relaySession;
        /// <summary>
        /// Comes from the session variables, which are also handed to both sub-sessions. Swaps and
        /// queued callbacks take this lock.
        /// </summary>
        object _sync;
        ILog _logger;

        /// <summary>
        /// Returns false if a P2P sub-session already exists, so one instance is reused for every
        /// switch back to P2P. Passing this makes the sub-session call back into this object.
        /// </summary>
        bool CreateP2PSession()
        {
            if(_p2pSession != null)
                return false;

            _p2pSession = new P2PSessionImpl(SubSessionType.P2P, Caller, Callee, this, _dependencies, _sessionVariables, false, SessionState);
            
            LogManager.LogWithCode(_logger, 85035);
            return true;
        }

        /// <summary>
        /// A null sub-session is ignored. The old sub-session is detached before the field is
        /// replaced, so its state changes stop reaching the upper session. With sendReInvite, the
        /// new sub-session first receives the upper session's current state and then sends a PBX
        /// re-invite starting from the caller side.
        /// </summary>
        void SetCurrentSubSession(ISubSession subSession, bool sendReInvite = false)
        {
            lock(_sync)
            {
                if (subSession == null)
                    return;

                LogManager.LogWithCode(_logger,85036, subSession.SessionType);
                if(_subSession != null)
                {
                    UnsubscribeFromSessionEvents();
                }

                _subSession = subSession;
                SubscribeToSessionEvents();

                if(sendReInvite)
                {
                    _subSession.UpdateSessionState(SessionState);
                    _subSession.SendPBXReInvite(CallParty.Caller);
                }
            }
        }

        void AutoSwitchSessions()
        {
            //Run only if PreferP2P mode enabled
            if(_sessionMode != SessionMode.PreferP2P)
            {
                return;
            }

            // If one of the calls is a VoIp Call (ICall), the media streams must be relayed. In this case, the session will stay in Relay
            if (Callee is ICall || Caller is ICall)
            {
                return;
            }

            MediaDescriptionCompareResult compareResult = MediaDescriptionHelper.Compare(Caller.MediaDescription, Callee.MediaDescription);

            //Session is already relayed, check if can be switch to P2P
            if(_subSession.SessionType == SubSessionType.Relay)
            {
                if(!compareResult.IsNetworkCompatible)
                {
                    LogManager.LogWithCode(_logger,85037, "Incompatible addresses");
                    return;
                }

                if (!compareResult.IsMediaProtocolCompatible)
                {
                    LogManager.LogWithCode(_logger, 85037, "Incompatible media protocols");
                    return;
                }

                foreach (List<CodecDescription> codecList in compareResult.SupportedCodecs)
                {
                    if (codecList.Count == 0)
                    {
                        LogManager.LogWithCode(_logger, 85037, "No supported codecs found");
                        return;
                    }
                    if (codecList.Count == 1 && codecList[0].Name == "telephone-event")
                    {
                        LogManager.LogWithCode(_logger, 85037, "No supported codecs found (only dtmf)");
                        return;
                    }
                }

                SwitchSubsession();
            }
            // else if the P2PSessionImpl is current
            else if(_subSession.SessionType == SubSessionType.P2P)
            {
                // if the descriptions are not compatible, relay the buffers
                bool incompatible = false;
                if (!compareResult.IsNetworkCompatible)
                {
                    incompatible = true;
                }
                if (!compareResult.IsMediaProtocolCompatible)
                {
                    incompatible = true;
                }
                if(compareResult.SupportedCodecs.Count == 0)
                {
                    incompatible = true;
                }
                foreach (List<CodecDescription> codecList in compareResult.SupportedCodecs)
                {
                    if (codecList.Count == 0)
                    {
                        incompatible = true;
                    }
                }
                if(incompatible)
                {
                    SwitchSubsession();
                }
            }
        }

        /// <summary>
        /// Flips the current sub-session to the other kind. The field changes only inside the
        /// scheduled task's callback, so SessionType still reports the old kind until the scheduler
        /// runs that task.
        /// </summary>
        public void SwitchSubsession()
        {
            lock(_sync)
            {

                if (_subSession.SessionType == SubSessionType.P2P)
                {
                    LogManager.LogWithCode(_logger, 85038, "Relay");
                    // The relay is created on first demand. If creation returns false, for example
                    // without a PBXCallFactory, the method returns and the call stays on P2P.
                    if(_relaySession == null)
                    {
                        CreateRelaySession(SessionCreationMode);
                    }

                    if (_relaySession == null)
                    {
                        return;
                    }

                    _scheduler.TryExecute(new ThirdPartyHoldTask(_relaySession, TaskType.PBXReInvite, () =>
                    {
                        SetCurrentSubSession(_relaySession, sendReInvite: true);
                    }));
                }
                else
                {
                    LogManager.LogWithCode(_logger, 85038, "P2P");
                    _scheduler.TryExecute(new ThirdPartyHoldTask(_p2pSession, TaskType.PBXReInvite, () =>
                    {
                        SetCurrentSubSession(_p2pSession, sendReInvite: true);
                    }));
                }
            }
        }

        /// <summary>
        /// Switches only when the mode is PreferP2P and the current sub-session is P2P. Otherwise
        /// it logs why and does nothing.
        /// </summary>
        void TrySwitchToRelay()
        {
            if(_sessionMode != SessionMode.PreferP2P)
            {
                LogManager.LogWithCode(_logger, 85039, "SessionMode is not set to PreferP2P");
                return;
            }

            if(_subSession.SessionType == SubSessionType.Relay)
            {
                LogManager.LogWithCode(_logger, 85039, "Session is already in relay mode");
                return;
            }

            SwitchSubsession();
        }

        /// <summary>
        /// Detaches events only from the current sub-session. A created but inactive sub-session is
        /// not touched here.
        /// </summary>
        void CloseSubSessions()
        {
            UnsubscribeFromSessionEvents();
        }

        #region IStatefulSession Implementation

        /// <summary>
        /// State is read from the upper session. The sub-session's own state is set separately
        /// through SetSubSessionState.
        /// </summary>
        public SessionState SessionState
        {
            get
            {
                return _upperSession.SessionState;
            }
        }

        public void SetSessionState(SessionState newState, int statusCode = 0, string reasonPhrase = null)
        {
            _upperSession.SetSessionState(newState, statusCode, reasonPhrase);
        }

        /// <summary>
        /// Forwards with the default status code and reason phrase.
        /// </summary>
        public void UpdateSessionState(SessionState newState)
        {
            _upperSession.SetSessionState(newState);
        }


        public void SetSubSessionState(SessionState sessionState, int statusCode = 0, string reasonPhrase = null)
        {
            _subSession.SetSubSessionState(sessionState, statusCode, reasonPhrase);
        }

        public event EventHandler<SessionStateChangeEventArgs> SessionStateChanged;

        void OnSessionStateChanged(SessionStateChangeEventArgs args)
        {
            SessionStateChanged?.Invoke(this, args);
        }

        #endregion

        #region ISubSession Implementation

        /// <summary>
        /// Empty for this object. Its own link to the current sub-session goes through
        /// SubscribeToSessionEvents.
        /// </summary>
        public void SubscribeToEvents()
        {
        }

        public void UnsubscribeFromEvents()
        {
        }

        void SubscribeToSessionEvents()
        {
            _subSession.SessionStateChanged += Session_SessionStateChanged;
            _subSession.SubscribeToEvents();
        }

        void UnsubscribeFromSessionEvents()
        {
            _subSession.SessionStateChanged -= Session_SessionStateChanged;
            _subSession.UnsubscribeFromEvents();
        }

        /// <summary>
        /// The event is re-raised while holding _sync, so it cannot run at the same time as a
        /// sub-session swap in SetCurrentSubSession.
        /// </summary>
        void Session_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            lock(_sync)
            {
                OnSessionStateChanged(e);
            }
        }

        /// <summary>
        /// Closes the current sub-session, resets the scheduler and then detaches events.
        /// CloseWithHangUp below does not reset the scheduler.
        /// </summary>
        public void Close()
        {
            _subSession.Close();
            _scheduler.Reset();
            CloseSubSessions();
        }

        public void CloseWithHangUp()
        {
            _subSession.CloseWithHangUp();
            CloseSubSessions();
        }

        #endregion

        #region ISessionMediaConnector Implementation

        /// <summary>
        /// Reflects the current sub-session, so the value can change after a switch.
        /// </summary>
        public CallMediaInfo CallerMediaInfo
        {
            get
            {
                return _subSession.CallerMediaInfo;
            }
        }

        public CallMediaInfo CalleeMediaInfo
        {
            get
            {
                return _subSession.CalleeMediaInfo;
            }
        }

        /// <summary>
        /// Each media connector method first asks for a relay switch. If the scheduler runs that
        /// task at once, the call reaches the relay; if not, it reaches the sub-session that is
        /// still current.
        /// </summary>
        public bool ConnectAudioReceiver(CallParty side, IAudioReceiver receiver)
        {
            TrySwitchToRelay();
            return _subSession.ConnectAudioReceiver(side, receiver);
        }

        public bool DisconnectAudioReceiver(CallParty side, IAudioReceiver receiver)
        {
            TrySwitchToRelay();
            return _subSession.DisconnectAudioReceiver(side, receiver);
        }

        public bool ConnectAudioSender(CallParty side, IAudioSender sender)
        {
            TrySwitchToRelay();
            return _subSession.ConnectAudioSender(side, sender);
        }

        public bool DisconnectAudioSender(CallParty side, IAudioSender sender)
        {
            TrySwitchToRelay();
            return _subSession.DisconnectAudioSender(side, sender);
        }

        public bool ConnectVideoReceiver(CallParty side, IVideoReceiver receiver)
        {
            TrySwitchToRelay();
            return _subSession.ConnectVideoReceiver(side, receiver);
        }

        public bool DisconnectVideoReceiver(CallParty side, IVideoReceiver receiver)
        {
            TrySwitchToRelay();
            return _subSession.DisconnectVideoReceiver(side, receiver);
        }

        #endregion

        #region ISessionTransferable Implementation

        public Transfer Transfer
        {
            get
            {
                return _subSession.Transfer;
            }
        }

        public void AcceptTransfer()
        {
            _subSession.AcceptTransfer();
        }

        public void NotifyTransferState(TransferState transferState)
        {
            _subSession.NotifyTransferState(transferState);
        }

        public void RejectTransfer()
        {
            _subSession.RejectTransfer();
        }

        public void ThirdPartyAttendedTransfer(ISessionCall transferor, ISessionCall transferee, ISessionCall target, CallParty targetParty)
        {
            _subSession.ThirdPartyAttendedTransfer(transferor, transferee, target, targetParty);
        }

        /// <summary>
        /// Called by the sub-session. It is wrapped in a TransferTask so the upper layer is told
        /// only when the scheduler executes it, in order with other queued operations.
        /// </summary>
        public void OnAttendedTransferRequested(ISessionCall transferor, ISessionCall transferee, ISessionCall target,
                                                CallParty targetParty)
        {
            var task = new TransferTask(this, TaskType.AttendedTransfer, () =>
            {
                AttendedTransferRequested(transferor, transferee, target, targetParty);
            });
            _scheduler.TryExecute(task);
        }

        /// <summary>
        /// The sub-session is marked TransferRequested before the upper layer is notified, and both
        /// steps happen under the lock.
        /// </summary>
        void AttendedTransferRequested(ISessionCall transferor, ISessionCall transferee, ISessionCall target, CallParty targetParty)
        {            
            lock(_sync)
            {
                _subSession.SetSubSessionState(SessionState.TransferRequested);
                // forward this event to upper layer
                _upperSession.OnAttendedTransferRequested(transferor, transferee, target, targetParty);
            }
        }

        public void ThirdPartyBlindTransfer(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target)
        {
            _subSession.ThirdPartyBlindTransfer(transferor, transferee, target);
        }

        /// <summary>
        /// Queued the same way as the attended case.
        /// </summary>
        public void OnBlindTransferRequested(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target)
        {
            var task = new TransferTask(this, TaskType.BlindTransfer, () =>
            {
                BlindTransferRequested(transferor, transferee, target);
            });
            _scheduler.TryExecute(task);
        }

        void BlindTransferRequested(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target)
        {
            lock(_sync)
            {
                _subSession.SetSubSessionState(SessionState.TransferRequested);
                // forward this event to upper layer
                _upperSession.OnBlindTransferRequested(transferor, transferee, target);
            }                       
        }

        /// <summary>
        /// Queued as a TransferTask, and the forced transfer reaches the sub-session only when the
        /// task runs.
        /// </summary>
        public void ForceTransfer(Transfer transfer)
        {
            var task = new TransferTask(this, TaskType.ForceTransfer, () =>
            {
                ForceTransferRequested(transfer);
            });
            _scheduler.TryExecute(task);
        }

        void ForceTransferRequested(Transfer transfer)
        {
            lock(_sync)
            {
                _subSession.ForceTransfer(transfer);
            }
        }

        #endregion

        #region ISessionRedirectable Implementation

        public RedirectionInfo RedirectionInfo
        {
            get
            {
                return _subSession.RedirectionInfo;
            }
        }

        public void ThirdPartyRedirection(RedirectionInfo redirectionEventArgs)
        {
            _subSession.ThirdPartyRedirection(redirectionEventArgs);
        }

        /// <summary>
        /// Passed straight up without going through the scheduler.
        /// </summary>
        public void OnRedirected(RedirectionInfo redirectionInfo)
        {
            _upperSession.OnRedirected(redirectionInfo);
        }

        #endregion

        #region ISessionReInvitable Implementation

        public void SendReInvite(CallParty party, ISessionCall sender, InviteArgs args)
        {
            _subSession.SendReInvite(party, sender, args);
        }

        /// <summary>
        /// Queued as a hold-type task bound to this object. The re-invite goes to whichever
        /// sub-session is current when the task runs.
        /// </summary>
        public void SendPBXReInvite(CallParty startWith = CallParty.Caller)
        {
            ThirdPartyHoldTask task = new ThirdPartyHoldTask(this, TaskType.PBXReInvite, () =>
            {
                _subSession.SendPBXReInvite(startWith);
            });
            _scheduler.TryExecute(task);
        }
        
        // Called from subsession
        public void OnReInviteRequested(CallParty side, ISessionCall call, InviteArgs args, bool ignoreReInviteFinished)
        {
            if (_subSession is RelaySession)
            {
                ignoreReInviteFinished = CalleeMediaInfo.CallType == CallerMediaInfo.CallType;
            }
            ReInviteTask task = new ReInviteTask(this, TaskType.ReInvite, call, ignoreReInviteFinished, args, () =>
            {
                ReInviteRequested(side, call, args);
            });

            _scheduler.TryExecute(task);
        }

        /// <summary>
        /// Runs under the lock, so the target sub-session cannot be swapped halfway through.
        /// </summary>
        void ReInviteRequested(CallParty side, ISessionCall sender, InviteArgs args)
        {
            lock(_sync)
            {
                _subSession.SendReInvite(side, sender, args);
            }
        }

        #endregion

        #region ISessionHoldable Implementation

        /// <summary>
        /// Returns whether the scheduler accepted the task, not whether the hold succeeded. If the
        /// sub-session's Hold returns false, the scheduler is told to move on to its next task
        /// right away.
        /// </summary>
        public bool Hold()
        {
            ThirdPartyHoldTask task = new ThirdPartyHoldTask(this, TaskType.ThirdPartyHold, () =>
            {
                if (!_subSession.Hold())
                {
                    _scheduler.ExecuteNextTask();
                }                
            });
            return _scheduler.TryExecute(task);
        }

        /// <summary>
        /// Mirrors Hold, with the same return meaning and the same advance when Unhold returns
        /// false.
        /// </summary>
        public bool Unhold()
        {
            ThirdPartyHoldTask task = new ThirdPartyHoldTask(this, TaskType.ThirdPartyUnhold, () =>
            {
                if (!_subSession.Unhold())
                {
                    _scheduler.ExecuteNextTask();
                }                
            });
            return _scheduler.TryExecute(task);
        }

        #endregion

        /// <summary>
        /// Returns false with no PBXCallFactory or when a relay already exists. Callers check
        /// _relaySession afterwards instead of this result.
        /// </summary>
        bool CreateRelaySession(SessionCreationMode sessionCreationMode)
        {
            if(_dependencies.PBXCallFactory == null)
            {
                return false;
            }
            if (_relaySession != null)
                return false;

            _relaySession = new RelaySession(Caller, Callee, this, _dependencies, _sessionVariables, sessionCreationMode);

            LogManager.LogWithCode(_logger, 85034, sessionCreationMode);
            return true;
        }

        protected ISessionCall Caller { get; private set; }

        protected ISessionCall Callee { get; private set; }

        /// <summary>
        /// Returns null whenever the current sub-session is P2P, even if a relay was created
        /// earlier.
        /// </summary>
        public RelaySession RelaySession
        {
            get
            {
                return _subSession as RelaySession;
            }
        }

        /// <summary>
        /// Caller, Callee and the logger are set before any sub-session is built, because creation
        /// reads them. The logger name ends in SessionType, for example
        /// "PBX.Session.&lt;id&gt;.Switch". A mode other than PreferP2P tries the relay and falls
        /// back to P2P when it cannot be created.
        /// </summary>
        public SwitchSession(IUpperSession upperSession, SessionMode sessionMode, SessionVariables sessionVariables, SessionDependencies dependencies)
        {
            _upperSession = upperSession;
            
            _dependencies = dependencies;
            _scheduler = dependencies.Scheduler;
            _sessionVariables = sessionVariables;
            this._sync = sessionVariables.Sync;
            Caller = sessionVariables.Caller;
            Callee = sessionVariables.Callee;

            _sessionMode = sessionMode;

            _logger = Ozeki.Common.LogManager.GetLogger(string.Format("{0}.{1}.{2}", "PBX.Session", upperSession.SessionID, SessionType));

            CreateP2PSession();
            
            if(_sessionMode == SessionMode.PreferP2P)
            {
                SetCurrentSubSession(_p2pSession);
            }
            else
            {
                CreateRelaySession(SessionCreationMode);
                if(_relaySession != null)
                {
                    SetCurrentSubSession(_relaySession);
                }
                else
                {
                    SetCurrentSubSession(_p2pSession);
                }
            }
        }

        public string SessionID
        {
            get { return _upperSession.SessionID; }
        }

        public SessionCreationMode SessionCreationMode
        {
            get { return _upperSession.SessionCreationMode; }
        }

        public void OnMessageSent(Message message)
        {
            _upperSession.OnMessageSent(message);
        }

        /// <summary>
        /// Always Switch, which sets it apart from the P2P and Relay sub-session types.
        /// </summary>
        public SubSessionType SessionType
        {
            get { return SubSessionType.Switch; }
        }

        /// <summary>
        /// Starts only the current sub-session. A sub-session chosen later is activated through
        /// SetCurrentSubSession and its re-invite.
        /// </summary>
        public void Start()
        {
            _subSession.Start();
        }
    }
}
