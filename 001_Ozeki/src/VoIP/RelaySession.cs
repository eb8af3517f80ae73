/*
 * Bridges a call through the PBX as two legs, a caller leg and a callee leg, each pairing a
 * P2PSessionImpl sub-session with a PBX server call. The constructor builds both legs and links
 * their media through a RelayConnector. Start picks the first relay-state object from
 * SessionCreationMode, and later session states map onto further relay states. DTMF, INFO, instant
 * messages, call-type changes, re-INVITEs and transfers from one leg are forwarded to the other
 * leg or to both sub-sessions, and most public entry points serialise on Sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class RelaySession : SessionAbstract, IRelaySession
    {
        private SessionDependencies _dependencies;
        private IPBXLocalCallFactory _callFactory;
        private RelayPBXCallContainer _relayCallContainer;
        private RelayConnector _relayConnector;
        /// <summary>
        /// Current relay-state object; it is null until Start runs and is replaced only inside
        /// ChangeRelayState.
        /// </summary>
        private AbstractRelayState _relayState;
        /// <summary>
        /// Built once, after both legs exist, and handed to every new state object, so each state
        /// sees the same two legs and this session.
        /// </summary>
        private RelayStateArgs _stateArgs;
        /// <summary>
        /// Makes Start choose the initial relay state only once.
        /// </summary>
        private bool _started;

        /// <summary>
        /// Set while the constructor runs; SwitchParties later swaps the sub-session inside these
        /// objects but keeps the RelayCall instances themselves.
        /// </summary>
        public RelayCall RelayCaller { get; private set; }
        public RelayCall RelayCallee { get; private set; }

        public RelaySession(
            ISessionCall caller, ISessionCall callee, IUpperSession upperSession,
            SessionDependencies dependencies, SessionVariables sessionVariables,
            SessionCreationMode sessionCreationMode
        )
            : base(
                SubSessionType.Relay, caller, callee, upperSession, dependencies, sessionVariables,
                upperSession.SessionState
            )
        {
            this._dependencies = dependencies;
            this._callFactory = dependencies.PBXCallFactory;
            this._relayCallContainer = dependencies.RelayCallContainer;
            // Set before the legs are created because both Create methods read
            // SessionCreationMode; both legs must also exist before the connector and _stateArgs
            // capture them.
            SessionCreationMode = sessionCreationMode;
            CreateCallerRelay();
            CreateCalleeRelay();
            _relayConnector = new RelayConnector(RelayCaller, RelayCallee);
            _relayConnector.ConnectCalls();
            _stateArgs = new RelayStateArgs(RelayCaller, RelayCallee, this);
        }

        /// <summary>
        /// Starts from the base caller info and, for each channel that is present, fills Encoder
        /// from the caller leg detector's decoder info and Decoder from its encoder info, then
        /// flags the channel as relayed; absent channels stay null.
        /// </summary>
        public override CallMediaInfo CallerMediaInfo
        {
            get
            {
                var callerInfo = base.CallerMediaInfo;
                if (callerInfo.AudioChannel != null)
                {
                    callerInfo.AudioChannel.Encoder = RelayCaller.CodecDetector.AudioDecoderInfo;
                    callerInfo.AudioChannel.Decoder = RelayCaller.CodecDetector.AudioEncoderInfo;
                    callerInfo.AudioChannel.RelayedMedia = true;
                }

                if (callerInfo.VideoChannel != null)
                {
                    callerInfo.VideoChannel.Encoder = RelayCaller.CodecDetector.VideoDecoderInfo;
                    callerInfo.VideoChannel.Decoder = RelayCaller.CodecDetector.VideoEncoderInfo;
                    callerInfo.VideoChannel.RelayedMedia = true;
                }

                return callerInfo;
            }
        }

        /// <summary>
        /// Same scheme as CallerMediaInfo, but fed from the callee leg's codec detector.
        /// </summary>
        public override CallMediaInfo CalleeMediaInfo
        {
            get
            {
                var calleeInfo = base.CalleeMediaInfo;
                if (calleeInfo.AudioChannel != null)
                {
                    calleeInfo.AudioChannel.Encoder = RelayCallee.CodecDetector.AudioDecoderInfo;
                    calleeInfo.AudioChannel.Decoder = RelayCallee.CodecDetector.AudioEncoderInfo;
                    calleeInfo.AudioChannel.RelayedMedia = true;
                }

                if (calleeInfo.VideoChannel != null)
                {
                    calleeInfo.VideoChannel.Encoder = RelayCallee.CodecDetector.VideoDecoderInfo;
                    calleeInfo.VideoChannel.Decoder = RelayCallee.CodecDetector.VideoEncoderInfo;
                    calleeInfo.VideoChannel.RelayedMedia = true;
                }

                return calleeInfo;
            }
        }

        /// <summary>
        /// Later calls return at once because of _started. A creation mode with no case here leaves
        /// _relayState null, so sub-session state events are then ignored.
        /// </summary>
        public override void Start()
        {
            lock (Sync)
            {
                if (_started)
                    return;
                _started = true;
                LogManager.LogWithCode(Logger, 85023);
                switch (SessionCreationMode)
                {
                    case SessionCreationMode.Normal:
                        ChangeRelayState(RelayStates.Setup);
                        break;
                    case SessionCreationMode.BlindTransfer:
                        ChangeRelayState(RelayStates.BlindTransferSetup);
                        break;
                    case SessionCreationMode.AttendedTransfer:
                        ChangeRelayState(RelayStates.AttendedTransfer);
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces the state object and calls its Start. Asking for the current state does
        /// nothing, so a running state is never restarted, and values without a case keep the
        /// current object. Callers already holding Sync can call in because lock uses re-entrant
        /// Monitor locks.
        /// </summary>
        private void ChangeRelayState(RelayStates state)
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85066, state);
                if (_relayState != null && _relayState.State == state)
                    return;
                switch (state)
                {
                    case RelayStates.Setup:
                        _relayState = new SetupRelayState(_stateArgs);
                        _relayState.Start();
                        break;
                    case RelayStates.InCall:
                        _relayState = new InCallRelayState(_stateArgs);
                        _relayState.Start();
                        break;
                    case RelayStates.ThirdPartyHoldSetup:
                        _relayState = new ThirdPartyHoldSetupRelayState(_stateArgs);
                        _relayState.Start();
                        break;
                    case RelayStates.ThirdPartyHold:
                        _relayState = new ThirdPartyHoldRelayState(_stateArgs);
                        _relayState.Start();
                        break;
                    case RelayStates.ThirdPartyUnhold:
                        _relayState = new ThirdPartyUnholdRelayState(_stateArgs);
                        _relayState.Start();
                        break;
                    case RelayStates.Transferring:
                        _relayState = new TransferRelayState(_stateArgs);
                        _relayState.Start();
                        break;
                    case RelayStates.BlindTransferSetup:
                        _relayState = new BlindTransferRelayState(_stateArgs);
                        _relayState.Start();
                        break;
                    case RelayStates.AttendedTransfer:
                        _relayState = new AttendedRelayState(_stateArgs);
                        _relayState.Start();
                        break;
                    case RelayStates.PBXReInvite:
                        _relayState = new PBXReInviteRelayState(_stateArgs);
                        _relayState.Start();
                        break;
                }
            }
        }

        /// <summary>
        /// Runs under Sync, so the state object's decision and any states it sets do not interleave
        /// with other locked entry points.
        /// </summary>
        private void CallerSession_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85067, "caller", e.SessionState);
                // A state change reported before Start (an error session is never started) has no
                // state object to handle it.
                _relayState?.Caller_SessionStateChanged(e);
            }
        }

        private void CalleeSession_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85067, "callee", e.SessionState);
                _relayState?.Callee_SessionStateChanged(e);
            }
        }

        /// <summary>
        /// The relay state moves first, so the new state object has started before the base stores
        /// the new session state. E.g. SetSessionState(OnHold) starts ThirdPartyHoldRelayState,
        /// then records OnHold with the given code and reason.
        /// </summary>
        public override void SetSessionState(SessionState newState, int statusCode = 0, string reason = null)
        {
            lock (Sync)
            {
                ChangeRelayState(newState);
                base.SetSessionState(newState, statusCode, reason);
            }
        }

        /// <summary>
        /// Like SetSessionState, but assigns SessionState directly, with no status code or reason
        /// and without calling base.SetSessionState.
        /// </summary>
        public override void UpdateSessionState(SessionState newState)
        {
            lock (Sync)
            {
                ChangeRelayState(newState);
                SessionState = newState;
            }
        }

        /// <summary>
        /// The in-call and party-hold states all map to InCall, OnHold maps to ThirdPartyHold, and
        /// Transferring maps to Transferring. Other states keep the relay state. An ended state
        /// also closes both legs' PBX calls, whatever the switch did.
        /// </summary>
        private void ChangeRelayState(SessionState newState)
        {
            switch (newState)
            {
                case SessionState.InCall:
                case SessionState.CalleeOnHold:
                case SessionState.CallerOnHold:
                case SessionState.OnHoldInactive:
                    ChangeRelayState(RelayStates.InCall);
                    break;
                case SessionState.OnHold:
                    ChangeRelayState(RelayStates.ThirdPartyHold);
                    break;
                case SessionState.Transferring:
                    ChangeRelayState(RelayStates.Transferring);
                    break;
            }

            if (SessionStateEx.IsSessionEnded(newState))
            {
                RelayCaller.ClosePBXCall();
                RelayCallee.ClosePBXCall();
            }
        }

        /// <summary>
        /// Pairs the real caller with a new outgoing server call built from the callee's owner and
        /// dial info; the attended flag is true only in AttendedTransfer mode.
        /// </summary>
        private void CreateCallerRelay()
        {
            var attended = SessionCreationMode == SessionCreationMode.AttendedTransfer;
            var outgoingServerCall =
                _callFactory.CreateOutgoingServerCall(Callee.Owner, new DialParameters(Callee.DialInfo), attended);
            // Registered under the caller's CallID before the sub-session is built.
            _relayCallContainer.TryAdd(Caller.CallID, outgoingServerCall);
            var session = new P2PSessionImpl(
                SubSessionType.RelayCaller, Caller,
                outgoingServerCall, this, _dependencies, MainSessionVariables, false
            );
            session.SessionStateChanged += CallerSession_SessionStateChanged;
            RelayCaller = new RelayCall(outgoingServerCall, session, _relayCallContainer, true);
            LogManager.LogWithCode(Logger, 85068, "caller");
        }

        /// <summary>
        /// If the callee is already in a call, the leg runs from Callee to an outgoing server call
        /// toward the caller's owner. Otherwise it runs from a new incoming server call from the
        /// caller's owner to Callee. The event handler is attached in both cases.
        /// </summary>
        private void CreateCalleeRelay()
        {
            P2PSessionImpl session;
            IPBXSessionCall serverCall;
            if (CallStateEx.IsInCall(Callee.CallState))
            {
                // The caller's dial info is reused, but the call type is forced to Audio whatever
                // media the caller has.
                var callee = new DialParameters(Caller.DialInfo) { CallType = CallType.Audio };
                serverCall = _callFactory.CreateOutgoingServerCall(Caller.Owner, callee, true);
                session = new P2PSessionImpl(
                    SubSessionType.RelayCallee, Callee,
                    serverCall, this, _dependencies, MainSessionVariables, true
                );
            }
            else
            {
                // Media types and SRTP mode start from the caller's media description; for a
                // caller that is an ICall, the media types are replaced by those in its own dial
                // parameters.
                CallMediaInfo mediaInfo = CallMediaInfo.FromMediaDescription(Caller.MediaDescription);
                var localCaller = Caller as ICall;
                if (localCaller != null)
                {
                    mediaInfo.MediaTypes.Clear();
                    // Requires any caller that is an ICall to also be an AbstractLocalCall, or the
                    // cast throws.
                    mediaInfo.MediaTypes = ((AbstractLocalCall)localCaller).DialParams.MediaTypes.ToList();
                }
                var qwe = new DialParameters(Caller.DialInfo.Clone());
                // The following lines are needed in order to preserve the transferor's SDP
                qwe.MediaTypes = mediaInfo.MediaTypes;
                qwe.SRTPMode = mediaInfo.SRTPMode;
                serverCall = _callFactory.CreateIncomingServerCall(Caller.Owner, qwe);
                session = new P2PSessionImpl(
                    SubSessionType.RelayCallee, serverCall, Callee,
                    this, _dependencies, MainSessionVariables, true
                );
            }

            session.SessionStateChanged += CalleeSession_SessionStateChanged;
            RelayCallee = new RelayCall(serverCall, session, _relayCallContainer, false);
            LogManager.LogWithCode(Logger, 85068, "callee");
        }

        private void SetExistingSessionState(P2PSessionImpl session, ICall pbxCall, CallParty callParty)
        {
            switch (pbxCall.CallState)
            {
                case CallState.LocalHeld:
                    if (callParty == CallParty.Caller)
                        session.SetSessionState(SessionState.CallerOnHold);
                    else
                        session.SetSessionState(SessionState.CalleeOnHold);
                    break;
                case CallState.RemoteHeld:
                    if (callParty == CallParty.Caller)
                        session.SetSessionState(SessionState.CalleeOnHold);
                    else
                        session.SetSessionState(SessionState.CallerOnHold);
                    break;
                case CallState.InactiveHeld:
                    session.SetSessionState(SessionState.OnHoldInactive);
                    break;
                case CallState.InCall:
                    session.SetSessionState(SessionState.InCall);
                    break;
            }
        }

        /// <summary>
        /// Returns false without change when the session is OnHoldInactive or when a hold setup,
        /// hold or unhold is already under way. Otherwise it enters ThirdPartyHoldSetup and returns
        /// true, meaning only that the hold sequence started. It expects Start to have set
        /// _relayState.
        /// </summary>
        public override bool Hold()
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85008);
                if (SessionState == SessionState.OnHoldInactive)
                {
                    LogManager.LogWithCode(Logger, 85064, "Already on hold");
                    return false;
                }

                if (_relayState.State == RelayStates.ThirdPartyHoldSetup)
                {
                    LogManager.LogWithCode(Logger, 85064, "Hold in progress");
                    return false;
                }

                if (_relayState.State == RelayStates.ThirdPartyHold)
                {
                    LogManager.LogWithCode(Logger, 85064, "Already on hold");
                    return false;
                }

                if (_relayState.State == RelayStates.ThirdPartyUnhold)
                {
                    LogManager.LogWithCode(Logger, 85064, "Unhold in progress");
                    return false;
                }

                ChangeRelayState(RelayStates.ThirdPartyHoldSetup);
                return true;
            }
        }

        /// <summary>
        /// Works only from ThirdPartyHold; from InCall, hold setup or any other relay state it
        /// returns false and changes nothing.
        /// </summary>
        public override bool Unhold()
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85009);
                if (_relayState.State != RelayStates.ThirdPartyHold)
                {
                    LogManager.LogWithCode(Logger, 85065, "Not in hold state");
                    return false;
                }

                ChangeRelayState(RelayStates.ThirdPartyUnhold);
                return true;
            }
        }

        /// <summary>
        /// Each sub-session with no transfer of its own is forced onto this session's Transfer; one
        /// that already has a transfer accepts it. Only then is the relay's Transfer accepted
        /// without notification. If the remote side accepts, any attended session gets the same
        /// Transfer, and the relay moves to Transferring, which starts TransferRelayState.
        /// </summary>
        public override void AcceptTransfer()
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85024);
                if (RelayCaller.Session.Transfer == null)
                {
                    LogManager.LogWithCode(Logger, 85062, "Caller");
                    RelayCaller.Session.ForceTransfer(Transfer);
                }
                else
                {
                    LogManager.LogWithCode(Logger, 85063, "Caller");
                    RelayCaller.Session.AcceptTransfer();
                }

                if (RelayCallee.Session.Transfer == null)
                {
                    LogManager.LogWithCode(Logger, 85062, "Callee");
                    RelayCallee.Session.ForceTransfer(Transfer);
                }
                else
                {
                    LogManager.LogWithCode(Logger, 85063, "Callee");
                    RelayCallee.Session.AcceptTransfer();
                }

                if (Transfer != null)
                {
                    bool remoteAccepted = Transfer.AcceptTransfer(notifyTransfer: false);
                    if (remoteAccepted)
                    {
                        LogManager.LogWithCode(Logger, 85054);
                        if (AttendedSession != null)
                            AttendedSession.ForceTransfer(Transfer);
                        SetSessionState(SessionState.Transferring);
                    }
                }
            }
        }

        /// <summary>
        /// Both sub-sessions reject unconditionally; the relay's Transfer is rejected silently and
        /// cleared, so later AcceptTransfer and NotifyTransferState calls see no transfer.
        /// </summary>
        public override void RejectTransfer()
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85025);
                RelayCaller.Session.RejectTransfer();
                RelayCallee.Session.RejectTransfer();
                if (Transfer != null)
                {
                    Transfer.RejectTransfer(notifyTransfer: false);
                    Transfer = null;
                }
            }
        }

        /// <summary>
        /// When the transferor is the callee leg's callee, that leg is told first; otherwise the
        /// caller leg goes first. Ended sub-sessions are skipped, and the relay's Transfer is
        /// updated last with notifyTransferor false.
        /// </summary>
        public override void NotifyTransferState(TransferState transferState)
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85026, transferState);
                if (Transfer != null && Transfer.Transferor == RelayCallee.Session.Callee)
                {
                    NotifySubSessionIfActive(RelayCallee.Session, transferState);
                    NotifySubSessionIfActive(RelayCaller.Session, transferState);
                }
                else
                {
                    NotifySubSessionIfActive(RelayCaller.Session, transferState);
                    NotifySubSessionIfActive(RelayCallee.Session, transferState);
                }
                if (Transfer != null)
                    Transfer.NotifyTransferState(transferState, notifyTransferor: false);
            }
        }

        private static void NotifySubSessionIfActive(P2PSessionImpl subSession, TransferState transferState)
        {
            if (subSession != null && !SessionStateEx.IsSessionEnded(subSession.SessionState))
                subSession.NotifyTransferState(transferState);
        }

        /// <summary>
        /// Only legs lacking a transfer receive the argument; transfers a leg already holds are
        /// kept. The relay Transfer is then rebuilt from the caller leg's transferor and the callee
        /// leg's transferee, so the argument itself is not stored. If the remote side accepts, the
        /// relay moves to Transferring.
        /// </summary>
        public override void ForceTransfer(Transfer transfer)
        {
            lock (Sync)
            {
                if (RelayCallee.Session.Transfer == null)
                    RelayCallee.Session.ForceTransfer(transfer);
                if (RelayCaller.Session.Transfer == null)
                    RelayCaller.Session.ForceTransfer(transfer);
                Transfer = new Transfer(RelayCaller.Session.Transfer.Transferor, RelayCallee.Session.Transfer.Transferee, this);
                bool remoteAccepted = Transfer.AcceptTransfer(notifyTransfer: false);
                if (remoteAccepted)
                    SetSessionState(SessionState.Transferring);
            }
        }

        /// <summary>
        /// The transferee the requesting side named is replaced by the party at the far end of the
        /// other leg; null means the requesting leg has already rejected the request.
        /// </summary>
        public override void OnAttendedTransferRequested(ISessionCall transferor, ISessionCall transferee, ISessionCall target, CallParty targetParty)
        {
            lock (Sync)
            {
                ISessionCall realTransferee = OnTransferRequest(transferor);
                if (realTransferee == null)
                    return;
                base.OnAttendedTransferRequested(transferor, realTransferee, target, targetParty);
            }
        }

        /// <summary>
        /// The target and its party are returned as given, with no remapping through the legs.
        /// </summary>
        protected override ISessionCall GetRealAttendedTransferTarget(ISessionCall transferor, ISessionCall target, CallParty targetParty, out CallParty realTargetParty)
        {
            realTargetParty = targetParty;
            return target;
        }

        public override void OnBlindTransferRequested(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target)
        {
            lock (Sync)
            {
                ISessionCall realTransferee = OnTransferRequest(transferor);
                if (realTransferee == null)
                    return;
                base.OnBlindTransferRequested(transferor, realTransferee, target);
            }
        }

        /// <summary>
        /// A transferor equal to Callee marks the callee leg as the requester, and anything else
        /// marks the caller leg. E.g. a request from Callee gives realTransferee =
        /// RelayCaller.Session.Caller. If that party is missing or a transfer between the two is
        /// already in progress, the requesting leg rejects and null is returned.
        /// </summary>
        private ISessionCall OnTransferRequest(ISessionCall transferor)
        {
            SubSessionType transferingSessionType = SubSessionType.RelayCaller;
            if (transferor.Equals(Callee))
                transferingSessionType = SubSessionType.RelayCallee;
            RelayCall transferingRelayCall = transferingSessionType == SubSessionType.RelayCallee ? RelayCallee : RelayCaller;
            ISessionCall realTransferee = GetRealTransferee(transferingSessionType);
            if (realTransferee == null)
            {
                transferingRelayCall.Session.RejectTransfer();
                return null;
            }
            if (TransferIsInProgress(transferor, realTransferee))
            {
                transferingRelayCall.Session.RejectTransfer();
                return null;
            }
            return realTransferee;
        }

        /// <summary>
        /// Maps the requesting leg to the outer party of the opposite leg; any other sub-session
        /// type gives null.
        /// </summary>
        private ISessionCall GetRealTransferee(SubSessionType requestingSessionType)
        {
            if (requestingSessionType == SubSessionType.RelayCallee)
            {
                return RelayCaller.Session.Caller;
            }
            else if (requestingSessionType == SubSessionType.RelayCaller)
            {
                return RelayCallee.Session.Callee;
            }
            return null;
        }

        /// <summary>
        /// Replaces one leg's sub-session with a new one whose caller and callee are swapped,
        /// copying the current state onto it. The old handler is detached first and the new one
        /// attached only after the state is copied, so the copy does not reach this relay through
        /// the handler.
        /// </summary>
        void IRelaySession.SwitchParties(CallParty callParty)
        {
            lock (Sync)
            {
                if (callParty == CallParty.Caller)
                {
                    RelayCaller.Session.SessionStateChanged -= CallerSession_SessionStateChanged;
                    var session = new P2PSessionImpl(SubSessionType.RelayCaller, RelayCaller.Session.Callee, RelayCaller.Session.Caller, this, _dependencies, MainSessionVariables, false);
                    session.SetSessionState(RelayCaller.Session.SessionState);
                    session.SessionStateChanged += CallerSession_SessionStateChanged;
                    RelayCaller.SetSession(session);
                }
                else
                {
                    RelayCallee.Session.SessionStateChanged -= CalleeSession_SessionStateChanged;
                    var session = new P2PSessionImpl(SubSessionType.RelayCallee, RelayCallee.Session.Callee, RelayCallee.Session.Caller, this, _dependencies, MainSessionVariables, false);
                    session.SetSessionState(RelayCallee.Session.SessionState);
                    session.SessionStateChanged += CalleeSession_SessionStateChanged;
                    RelayCallee.SetSession(session);
                }
            }
        }

        /// <summary>
        /// Re-INVITEs from the outer parties, the caller leg's caller or the callee leg's callee,
        /// go up to UpperSession with ignoreReInviteFinished true. A caller-side one from the
        /// callee leg's caller is sent out on the callee leg. A callee-side one from the caller
        /// leg's callee is sent out on the caller leg. Any other combination is dropped.
        /// </summary>
        public override void OnReInviteRequested(CallParty side, ISessionCall sender, InviteArgs args, bool ignoreReInviteFinished = false)
        {
            lock (Sync)
            {
                if (sender.Equals(RelayCaller.Session.Caller) || sender.Equals(RelayCallee.Session.Callee))
                {
                    UpperSession.OnReInviteRequested(side, sender, args, true);
                    return;
                }

                if (side == CallParty.Caller && sender.Equals(RelayCallee.Session.Caller))
                {
                    RelayCallee.Session.SendReInvite(side, sender, args);
                    return;
                }
                if (side == CallParty.Callee && sender.Equals(RelayCaller.Session.Callee))
                {
                    RelayCaller.Session.SendReInvite(side, sender, args);
                }
            }
        }

        /// <summary>
        /// Routes by side alone: Caller goes out on the caller leg and anything else on the callee
        /// leg; no lock is taken.
        /// </summary>
        public override void SendReInvite(CallParty side, ISessionCall sender, InviteArgs args)
        {
            if (side == CallParty.Caller)
                RelayCaller.Session.SendReInvite(side, sender, args);
            else
                RelayCallee.Session.SendReInvite(side, sender, args);
        }

        /// <summary>
        /// startWith is not used; the request only switches the relay to the PBXReInvite state.
        /// </summary>
        public override void SendPBXReInvite(CallParty startWith)
        {
            ChangeRelayState(RelayStates.PBXReInvite);
        }

        /// <summary>
        /// Wires each leg's events to handlers that forward them to the opposite leg, then has both
        /// sub-sessions subscribe. A second call attaches every handler again.
        /// </summary>
        public override void SubscribeToEvents()
        {
            lock (Sync)
            {
                RelayCaller.DtmfStarted += RelayCaller_DtmfStarted;
                RelayCaller.DtmfReceived += RelayCaller_DtmfReceived;
                RelayCaller.InstantMessageReceived += RelayCaller_InstantMessageReceived;
                RelayCaller.InfoDataReceived += RelayCaller_InfoDataReceived;
                RelayCaller.CallTypeChanged += RelayCaller_CallTypeChanged;
                RelayCaller.MediaSessionMediaDataTimedOut += RelayCaller_MediaSessionMediaDataTimedOut;

                RelayCallee.DtmfStarted += RelayCallee_DtmfStarted;
                RelayCallee.DtmfReceived += RelayCallee_DtmfReceived;
                RelayCallee.InstantMessageReceived += RelayCallee_InstantMessageReceived;
                RelayCallee.InfoDataReceived += RelayCallee_InfoDataReceived;
                RelayCallee.CallTypeChanged += RelayCallee_CallTypeChanged;
                RelayCallee.MediaSessionMediaDataTimedOut += RelayCallee_MediaSessionMediaDataTimedOut;

                RelayCaller.Session.SubscribeToEvents();
                RelayCallee.Session.SubscribeToEvents();
            }
        }

        /// <summary>
        /// The null checks let this run even if a leg was never created; it takes no lock.
        /// </summary>
        public override void UnsubscribeFromEvents()
        {
            if (RelayCaller != null)
            {
                RelayCaller.DtmfStarted -= RelayCaller_DtmfStarted;
                RelayCaller.DtmfReceived -= RelayCaller_DtmfReceived;
                RelayCaller.InstantMessageReceived -= RelayCaller_InstantMessageReceived;
                RelayCaller.InfoDataReceived -= RelayCaller_InfoDataReceived;
                RelayCaller.CallTypeChanged -= RelayCaller_CallTypeChanged;
                RelayCaller.MediaSessionMediaDataTimedOut -= RelayCaller_MediaSessionMediaDataTimedOut;

                RelayCaller.Session.UnsubscribeFromEvents();
            }

            if (RelayCallee != null)
            {
                RelayCallee.DtmfStarted -= RelayCallee_DtmfStarted;
                RelayCallee.DtmfReceived -= RelayCallee_DtmfReceived;
                RelayCallee.InstantMessageReceived -= RelayCallee_InstantMessageReceived;
                RelayCallee.InfoDataReceived -= RelayCallee_InfoDataReceived;
                RelayCallee.CallTypeChanged -= RelayCallee_CallTypeChanged;
                RelayCallee.MediaSessionMediaDataTimedOut -= RelayCallee_MediaSessionMediaDataTimedOut;

                RelayCallee.Session.UnsubscribeFromEvents();
            }
        }

        /// <summary>
        /// Media hookups pass straight to the RelayConnector built in the constructor, return its
        /// result and do not lock Sync.
        /// </summary>
        public override bool ConnectAudioReceiver(CallParty side, IAudioReceiver receiver)
        {
            return _relayConnector.ConnectAudioReceiver(side, receiver);
        }

        public override bool DisconnectAudioReceiver(CallParty side, IAudioReceiver receiver)
        {
            return _relayConnector.DisconnectAudioReceiver(side, receiver);
        }

        public override bool ConnectAudioSender(CallParty side, IAudioSender sender)
        {
            return _relayConnector.ConnectAudioSender(side, sender);
        }

        public override bool DisconnectAudioSender(CallParty side, IAudioSender sender)
        {
            return _relayConnector.DisconnectAudioSender(side, sender);
        }

        public override bool ConnectVideoReceiver(CallParty side, IVideoReceiver receiver)
        {
            return _relayConnector.ConnectVideoReceiver(side, receiver);
        }

        public override bool DisconnectVideoReceiver(CallParty side, IVideoReceiver receiver)
        {
            return _relayConnector.DisconnectVideoReceiver(side, receiver);
        }

        /// <summary>
        /// The connector is disposed before handlers are removed and the legs are closed, so media
        /// links are released before the calls.
        /// </summary>
        public override void Close()
        {
            lock (Sync)
            {
                _relayConnector.Dispose();
                UnsubscribeFromEvents();
                RelayCaller.Close();
                RelayCallee.Close();
            }
        }

        /// <summary>
        /// Same teardown as Close, but each leg's sub-session hangs up instead of the RelayCall
        /// objects being closed.
        /// </summary>
        public override void CloseWithHangUp()
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85013);
                _relayConnector.Dispose();
                UnsubscribeFromEvents();
                RelayCaller.Session.CloseWithHangUp();
                RelayCallee.Session.CloseWithHangUp();
            }
        }

        /// <summary>
        /// Pushes the relay's Transfer onto both sub-sessions even if a leg already holds one,
        /// unlike ForceTransfer, which skips such legs.
        /// </summary>
        protected override void ThirdPartyTransfer()
        {
            RelayCaller.Session.ForceTransfer(Transfer);
            RelayCallee.Session.ForceTransfer(Transfer);
        }

        /// <summary>
        /// A CANCEL is sent to the callee leg's callee before that leg is told about the
        /// redirection.
        /// </summary>
        public override void ThirdPartyRedirection(RedirectionInfo redirectionInfo)
        {
            LogManager.LogWithCode(Logger, 85033, redirectionInfo);
            RelayCallee.Session.Callee.Cancel.SendCancel();
            RelayCallee.Session.OnRedirected(redirectionInfo);
        }

        /// <summary>
        /// DTMF crosses legs: a tone started on one leg starts on the other, and DtmfReceived on
        /// one leg stops the tone on the other.
        /// </summary>
        private void RelayCaller_DtmfStarted(object sender, DtmfInfo e)
        {
            RelayCallee.StartDtmf(e);
        }

        private void RelayCaller_DtmfReceived(object sender, DtmfInfo e)
        {
            RelayCallee.StopDtmf(e);
        }

        private void RelayCallee_DtmfStarted(object sender, DtmfInfo e)
        {
            RelayCaller.StartDtmf(e);
        }

        private void RelayCallee_DtmfReceived(object sender, DtmfInfo e)
        {
            RelayCaller.StopDtmf(e);
        }
        /// <summary>
        /// INFO payloads, instant messages and call-type changes go unchanged to the opposite leg.
        /// </summary>
        private void RelayCaller_InfoDataReceived(object sender, InfoData e)
        {
            RelayCallee.SendInfo(e);
        }

        private void RelayCallee_InfoDataReceived(object sender, InfoData e)
        {
            RelayCaller.SendInfo(e);
        }

        private void RelayCaller_InstantMessageReceived(object sender, InstantMessage e)
        {
            RelayCallee.SendInstantMessage(e);
        }

        private void RelayCallee_InstantMessageReceived(object sender, InstantMessage e)
        {
            RelayCaller.SendInstantMessage(e);
        }

        private void RelayCaller_CallTypeChanged(object sender, CallTypeEventArgs e)
        {
            RelayCallee.ModifyCallType(e.CallType);
        }

        private void RelayCallee_CallTypeChanged(object sender, CallTypeEventArgs e)
        {
            RelayCaller.ModifyCallType(e.CallType);
        }

        /// <summary>
        /// Only audio timeouts count. In InCall the limit is AudioTimeoutSeconds and in RemoteHeld
        /// it is AudioOnHoldTimeoutSeconds; a limit of zero or less never hangs up. E.g. with a
        /// limit of 30, a report of 29 keeps the call and 30 hangs up both legs. The relay's Caller
        /// state is checked, and other states never hang up.
        /// </summary>
        private void RelayCaller_MediaSessionMediaDataTimedOut(object sender, MediaDataTimedOutEventArgs e)
        {
            if (e.Channel.MediaType != MediaType.Audio)
                return;
            if (Caller.CallState == CallState.InCall)
            {
                if (e.Policy.AudioTimeoutSeconds <= 0)
                    return;
                if (e.TimeoutSeconds < e.Policy.AudioTimeoutSeconds)
                    return;
                CloseWithHangUp();
            }
            else if (Caller.CallState == CallState.RemoteHeld)
            {
                if (e.Policy.AudioOnHoldTimeoutSeconds <= 0)
                    return;
                if (e.TimeoutSeconds < e.Policy.AudioOnHoldTimeoutSeconds)
                    return;
                CloseWithHangUp();
            }
        }

        /// <summary>
        /// Same rules as the caller-side handler, judged on the relay's Callee call state.
        /// </summary>
        private void RelayCallee_MediaSessionMediaDataTimedOut(object sender, MediaDataTimedOutEventArgs e)
        {
            if (e.Channel.MediaType != MediaType.Audio)
                return;
            if (Callee.CallState == CallState.InCall)
            {
                if (e.Policy.AudioTimeoutSeconds <= 0)
                    return;
                if (e.TimeoutSeconds < e.Policy.AudioTimeoutSeconds)
                    return;
                CloseWithHangUp();
            }
            else if (Callee.CallState == CallState.RemoteHeld)
            {
                if (e.Policy.AudioOnHoldTimeoutSeconds <= 0)
                    return;
                if (e.TimeoutSeconds < e.Policy.AudioOnHoldTimeoutSeconds)
                    return;
                CloseWithHangUp();
            }
        }
    }
}
