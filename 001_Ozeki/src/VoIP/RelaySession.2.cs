/*
 * Bridges one caller and one callee through two server-side legs, each a RelayCall that pairs a
 * server call from the call factory with its own P2PSessionImpl sub-session. The constructor
 * builds the caller leg, then the callee leg, then a RelayConnector that joins their media, and
 * finally the state arguments shared by every relay state object. Start picks the first relay
 * state from the creation mode, and later changes come from hold, unhold, re-invite or session
 * state updates. State events from both sub-sessions go to the current relay state object, while
 * DTMF, instant messages, INFO data and call type changes are copied from one leg to the other.
 * Most members lock the Sync object before touching the legs or the relay state.
 */
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A session that sits between the outer caller and callee and passes signalling and media
    /// through two legs instead of joining the parties directly.
    /// </summary>
    public class RelaySession : SessionAbstract, IRelaySession
    {
        #region Private

        /// <summary>
        /// Kept after construction so SwitchParties can build replacement sub-sessions with the
        /// same dependencies.
        /// </summary>
        private readonly SessionDependencies _dependencies;
        private readonly IPBXLocalCallFactory _callFactory;
        /// <summary>
        /// Receives the caller leg's server call under the caller's CallID, and is handed to both
        /// RelayCall objects.
        /// </summary>
        private readonly RelayPBXCallContainer _relayCallContainer;
        /// <summary>
        /// Created in the constructor once both legs exist; Close and CloseWithHangUp dispose it
        /// before the legs are closed.
        /// </summary>
        private readonly RelayConnector _relayConnector;

        /// <summary>
        /// Current relay state object. It stays null until the first ChangeRelayState call, and
        /// each later change replaces it with a new instance.
        /// </summary>
        private AbstractRelayState _relayState;

        /// <summary>
        /// One instance shared by every relay state object; it carries both legs and this session.
        /// </summary>
        private readonly RelayStateArgs _stateArgs;

        /// <summary>
        /// Set by the first Start call so that later calls return at once.
        /// </summary>
        private bool _started;

        /// <summary>
        /// Rebuilds one leg's sub-session with caller and callee swapped and copies the old
        /// session's state into it. The old handler is removed first so the old session no longer
        /// feeds the relay state. The new handler is added only after the state copy, so any event
        /// the copy raises is not seen here.
        /// </summary>
        void IRelaySession.SwitchParties(CallParty callParty)
        {
            lock (Sync)
            {
                if (callParty == CallParty.Caller)
                {
                    RelayCaller.Session.SessionStateChanged -= CallerSession_SessionStateChanged;

                    var session = new P2PSessionImpl(SubSessionType.RelayCaller,
                        RelayCaller.Session.Callee, RelayCaller.Session.Caller, this, _dependencies, MainSessionVariables, false, SessionState.Created);

                    session.SetSessionState(RelayCaller.Session.SessionState);

                    session.SessionStateChanged += CallerSession_SessionStateChanged;

                    RelayCaller.SetSession(session);

                }
                else
                {
                    RelayCallee.Session.SessionStateChanged -= CalleeSession_SessionStateChanged;

                    var session = new P2PSessionImpl(SubSessionType.RelayCallee,
                        RelayCallee.Session.Callee, RelayCallee.Session.Caller, this, _dependencies, MainSessionVariables, false, SessionState.Created);

                    session.SetSessionState(RelayCallee.Session.SessionState);

                    session.SessionStateChanged += CalleeSession_SessionStateChanged;

                    RelayCallee.SetSession(session);
                }
            }
        }

        #endregion Private

        #region Public

        /// <summary>
        /// Relay session uses this property
        /// </summary>
        public RelayCall RelayCaller { get; private set; }
        /// <summary>
        /// Relay session uses this property
        /// </summary>
        public RelayCall RelayCallee { get; private set; }

        /// <summary>
        /// Returns false when the session is already OnHoldInactive or the relay is in any
        /// third-party hold or unhold state. Otherwise it enters ThirdPartyHoldSetup and returns
        /// true, which means the hold setup has started, not that the hold is finished.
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
        /// Unhold is allowed only from ThirdPartyHold; from any other relay state it logs the
        /// reason and returns false.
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
        /// Every handler sends the event to the opposite leg. Each call adds another set of
        /// handlers, so it should be matched by one UnsubscribeFromEvents call, or events would be
        /// forwarded more than once.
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

                RelayCallee.DtmfStarted += RelayCallee_DtmfStarted;
                RelayCallee.DtmfReceived += RelayCallee_DtmfReceived;
                RelayCallee.InstantMessageReceived += RelayCallee_InstantMessageReceived;
                RelayCallee.InfoDataReceived += RelayCallee_InfoDataReceived;
                RelayCallee.CallTypeChanged += RelayCallee_CallTypeChanged;

                RelayCaller.Session.SubscribeToEvents();
                RelayCallee.Session.SubscribeToEvents();
            }
        }

        /// <summary>
        /// Null-checks each leg and takes no lock; Close and CloseWithHangUp call it while they
        /// already hold Sync.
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

                RelayCaller.Session.UnsubscribeFromEvents();
            }

            if (RelayCallee != null)
            {
                RelayCallee.DtmfStarted -= RelayCallee_DtmfStarted;
                RelayCallee.DtmfReceived -= RelayCallee_DtmfReceived;
                RelayCallee.InstantMessageReceived -= RelayCallee_InstantMessageReceived;
                RelayCallee.InfoDataReceived -= RelayCallee_InfoDataReceived;
                RelayCallee.CallTypeChanged -= RelayCallee_CallTypeChanged;

                RelayCallee.Session.UnsubscribeFromEvents();
            }
        }

        /// <summary>
        /// Routes a re-invite by who sent it. If it comes from an outer party (the caller leg's
        /// caller or the callee leg's callee), it goes up to UpperSession with
        /// ignoreReInviteFinished set to true. If it comes from an inner party, it is resent on the
        /// opposite leg when the side matches. Any other combination is dropped.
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
                    return;
                }
            }
        }

        /// <summary>
        /// The leg is chosen only by side: Caller goes to the caller leg, and every other value
        /// goes to the callee leg.
        /// </summary>
        public override void SendReInvite(CallParty side, ISessionCall sender, InviteArgs args)
        {
            if (side == CallParty.Caller)
            {
                RelayCaller.Session.SendReInvite(side, sender, args);
            }
            else
            {
                RelayCallee.Session.SendReInvite(side, sender, args);
            }
        }

        /// <summary>
        /// Only moves the relay into PBXReInvite; if that is already the current relay state,
        /// ChangeRelayState does nothing.
        /// </summary>
        public override void SendPBXReInvite(CallParty startWith)
        {
            ChangeRelayState(RelayStates.PBXReInvite);
        }

        #region Event Handlers

        /// <summary>
        /// INFO data, instant messages and call type changes received on one leg are sent unchanged
        /// on the other leg.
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
        /// DTMF is passed on in two steps: DtmfStarted starts the tone on the opposite leg, and
        /// DtmfReceived stops it there.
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

        #endregion Event Handlers

        #endregion Public

        #region Private

        /// <summary>
        /// Builds the caller leg: an outgoing server call to the callee's owner with the callee's
        /// dial info. The leg's sub-session has the real Caller on one side and that server call on
        /// the other.
        /// </summary>
        private void CreateCallerRelay()
        {
            var pbxCall = _callFactory.CreateOutgoingServerCall(Callee.Owner, new DialParameters(Callee.DialInfo), false);

            // Stored under the original caller's CallID, so the container can find the server call
            // by that ID.
            _relayCallContainer.TryAdd(Caller.CallID, pbxCall);

            var session = new P2PSessionImpl(SubSessionType.RelayCaller,
                Caller, pbxCall, this, _dependencies, MainSessionVariables, false, SessionState.Created);

            session.SessionStateChanged += CallerSession_SessionStateChanged;

            // The last argument marks this RelayCall as the caller leg; CreateCalleeRelay passes
            // false.
            RelayCaller = new RelayCall(pbxCall, session, _relayCallContainer, true);

            LogManager.LogWithCode(Logger, 85068, "caller");
        }

        /// <summary>
        /// Builds the callee leg in one of two ways. If the callee is already in a call, it uses an
        /// outgoing audio-only server call from the caller's owner, with Callee as this leg's
        /// caller. Otherwise it uses an incoming server call carrying the caller's media, with the
        /// server call as this leg's caller and Callee as its callee.
        /// </summary>
        private void CreateCalleeRelay()
        {
            P2PSessionImpl session;
            IPBXSessionCall pbxCall;

            if (CallStateEx.IsInCall(Callee.CallState))
            {
                var calleeParameters = new DialParameters(Caller.DialInfo)
                {
                    CallType = CallType.Audio,
                };
                pbxCall = _callFactory.CreateOutgoingServerCall(Caller.Owner, calleeParameters, true);
                session = new P2PSessionImpl(SubSessionType.RelayCallee, Callee, pbxCall, this, _dependencies, MainSessionVariables, true, SessionState.Created);
            }
            else
            {
                // Media types and SRTP mode start from the caller's media description.
                var mediaInfo = CallMediaInfo.FromMediaDescription(Caller.MediaDescription);
                var call = Caller as ICall;
                // When the caller is an ICall, its own dial parameters replace the media types
                // taken from the description.
                if (call != null)
                {
                    mediaInfo.MediaTypes.Clear();
                    mediaInfo.MediaTypes = ((AbstractLocalCall)call).DialParams.MediaTypes.ToList();
                }
                // Built from a clone of the caller's dial info, with the media types and SRTP mode
                // chosen above.
                var dialParameters = new DialParameters(Caller.DialInfo.Clone())
                {
                    MediaTypes = mediaInfo.MediaTypes,
                    SRTPMode = mediaInfo.SRTPMode 
                };


                pbxCall = _callFactory.CreateIncomingServerCall(Caller.Owner, dialParameters);
                session = new P2PSessionImpl(SubSessionType.RelayCallee, pbxCall, Callee,
                                             this, _dependencies, MainSessionVariables, true, SessionState.Created);
            }

            session.SessionStateChanged += CalleeSession_SessionStateChanged;

            RelayCallee = new RelayCall(pbxCall, session, _relayCallContainer, false);

            LogManager.LogWithCode(Logger, 85068, "callee");
        }

        #endregion Private

        #region IRelaySession

        /// <summary>
        /// Order matters: the connector is disposed and every handler removed before the legs
        /// close, so closing a leg raises nothing into this session.
        /// </summary>
        public override void Close()
        {
            lock (Sync)
            {
                _relayConnector.Dispose();
                //call this before we close the sessions
                UnsubscribeFromEvents();

                RelayCaller.Close();
                RelayCallee.Close();
            }
        }

        /// <summary>
        /// Same order as Close, but each leg's sub-session hangs up instead of simply closing.
        /// </summary>
        public override void CloseWithHangUp()
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85013);
                _relayConnector.Dispose();
                //call this before we close the sessions
                UnsubscribeFromEvents();

                RelayCaller.Session.CloseWithHangUp();
                RelayCallee.Session.CloseWithHangUp();
            }
        }

        /// <summary>
        /// For each leg, if its sub-session has no transfer yet, this session's Transfer is forced
        /// into it; otherwise that leg accepts its own transfer. If this session's Transfer is then
        /// accepted, it is also forced onto AttendedSession when there is one, and the session
        /// becomes Transferring. Through the SetSessionState override, that step also starts the
        /// Transferring relay state.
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

                if (Transfer != null && Transfer.AcceptTransfer(false))
                {
                    LogManager.LogWithCode(Logger, 85054);

                    if (AttendedSession != null)
                        AttendedSession.ForceTransfer(Transfer);

                    SetSessionState(SessionState.Transferring);
                }
            }
        }

        /// <summary>
        /// Both legs reject first; then this session's own Transfer, if any, is rejected and
        /// cleared.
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
                    Transfer.RejectTransfer(false);
                    Transfer = null;
                }
            }
        }

        /// <summary>
        /// Sent to both legs, then to this session's own Transfer when there is one.
        /// </summary>
        public override void NotifyTransferState(TransferState transferState)
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85026, transferState);

                RelayCaller.Session.NotifyTransferState(transferState);
                RelayCallee.Session.NotifyTransferState(transferState);

                if (Transfer != null)
                {
                    Transfer.NotifyTransferState(transferState, false);
                }
            }
        }

        /// <summary>
        /// Gives any leg that has no transfer the forced one. It then builds a new Transfer from
        /// the caller leg's transferor and the callee leg's transferee. The session becomes
        /// Transferring only if that new transfer is accepted.
        /// </summary>
        public override void ForceTransfer(Transfer transfer)
        {
            lock (Sync)
            {
                if (RelayCallee.Session.Transfer == null)
                {
                    RelayCallee.Session.ForceTransfer(transfer);
                }

                if (RelayCaller.Session.Transfer == null)
                {
                    RelayCaller.Session.ForceTransfer(transfer);
                }

                Transfer = new Transfer(RelayCaller.Session.Transfer.Transferor, RelayCallee.Session.Transfer.Transferee, this);
                if (Transfer.AcceptTransfer(false))
                {
                    SetSessionState(SessionState.Transferring);
                }
            }
        }

        /// <summary>
        /// The given transferee is ignored; OnTransferRequest works out the party on the far side
        /// of the relay, and a null result means the request was already rejected on the requesting
        /// leg.
        /// </summary>
        public override void OnAttendedTransferRequested(ISessionCall transferor, ISessionCall transferee, ISessionCall target, CallParty targetParty)
        {
            lock (Sync)
            {
                var realTransferee = OnTransferRequest(transferor);
                if (realTransferee == null)
                    return;

                base.OnAttendedTransferRequested(transferor, realTransferee, target, targetParty);
            }
        }

        /// <summary>
        /// Targets need no translation across the relay, so the target and its party are returned
        /// unchanged.
        /// </summary>
        protected override ISessionCall GetRealAttendedTransferTarget(ISessionCall transferor, ISessionCall target, CallParty targetParty, out CallParty realTargetParty)
        {
            realTargetParty = targetParty;
            return target;
        }

        /// <summary>
        /// Same transferee replacement as for attended transfers, before the base blind-transfer
        /// logic runs.
        /// </summary>
        public override void OnBlindTransferRequested(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target)
        {
            lock (Sync)
            {
                var realTransferee = OnTransferRequest(transferor);
                if (realTransferee == null)
                    return;

                base.OnBlindTransferRequested(transferor, realTransferee, target);
            }
        }

        /// <summary>
        /// Treats the transferor as the callee side only when it equals Callee; any other
        /// transferor counts as the caller side. The request is rejected on that side's leg when no
        /// far party is found or when a transfer between the two is already in progress.
        /// </summary>
        private ISessionCall OnTransferRequest(ISessionCall transferor)
        {
            var transferorSessionType = SubSessionType.RelayCaller;

            if (transferor.Equals(Callee))
            {
                transferorSessionType = SubSessionType.RelayCallee;
            }

            var relayCall = transferorSessionType == SubSessionType.RelayCallee ? RelayCallee : RelayCaller;

            var realTransferee = GetRealTransferee(transferorSessionType);

            if (realTransferee == null)
            {
                relayCall.Session.RejectTransfer();
                return null;
            }

            if (TransferIsInProgress(transferor, realTransferee))
            {
                relayCall.Session.RejectTransfer();
                return null;
            }

            return realTransferee;
        }

        /// <summary>
        /// The far party is the outer endpoint of the other leg: a request from the callee side
        /// gets the caller leg's caller, and a request from the caller side gets the callee leg's
        /// callee.
        /// </summary>
        private ISessionCall GetRealTransferee(SubSessionType requestingSessionType)
        {
            if (requestingSessionType == SubSessionType.RelayCallee)
            {
                return RelayCaller.Session.Caller;
            }

            if (requestingSessionType == SubSessionType.RelayCaller)
            {
                return RelayCallee.Session.Callee;
            }

            return null;
        }

        #endregion IRelaySession

        #region IMediaConnector

        /// <summary>
        /// All audio and video attach and detach calls go to the RelayConnector, which decides
        /// which leg the given side maps to and returns its result.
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

        #endregion IMediaConnector

        #region IThirdPartySession

        /// <summary>
        /// Pushes this session's current Transfer into both legs, caller leg first.
        /// </summary>
        protected override void ThirdPartyTransfer()
        {
            RelayCaller.Session.ForceTransfer(Transfer);
            RelayCallee.Session.ForceTransfer(Transfer);
        }

        /// <summary>
        /// Cancels the pending call to the callee leg's callee, then passes the redirection to that
        /// leg's sub-session.
        /// </summary>
        public override void ThirdPartyRedirection(RedirectionInfo redirectionInfo)
        {
            LogManager.LogWithCode(Logger, 85033, redirectionInfo);
            RelayCallee.Session.Callee.Cancel.SendCancel();
            RelayCallee.Session.OnRedirected(redirectionInfo);
        }

        #endregion IThirdPartySession

        #region IMediaInfo

        /// <summary>
        /// Starts from the base media info and fills each present channel with codec info from the
        /// caller leg's detector. The encoder slot takes the detector's decoder info and the
        /// decoder slot takes its encoder info, and each channel is flagged as relayed.
        /// </summary>
        public override CallMediaInfo CallerMediaInfo
        {
            get
            {
                var mediaInfo = base.CallerMediaInfo;

                if (mediaInfo.AudioChannel != null)
                {
                    mediaInfo.AudioChannel.Encoder = RelayCaller.CodecDetector.AudioDecoderInfo;
                    mediaInfo.AudioChannel.Decoder = RelayCaller.CodecDetector.AudioEncoderInfo;
                    mediaInfo.AudioChannel.RelayedMedia = true;
                }

                if (mediaInfo.VideoChannel != null)
                {
                    mediaInfo.VideoChannel.Encoder = RelayCaller.CodecDetector.VideoDecoderInfo;
                    mediaInfo.VideoChannel.Decoder = RelayCaller.CodecDetector.VideoEncoderInfo;
                    mediaInfo.VideoChannel.RelayedMedia = true;
                }

                return mediaInfo;
            }
        }

        /// <summary>
        /// Same as CallerMediaInfo, but uses the callee leg's codec detector.
        /// </summary>
        public override CallMediaInfo CalleeMediaInfo
        {
            get
            {
                var mediaInfo = base.CalleeMediaInfo;

                if (mediaInfo.AudioChannel != null)
                {
                    mediaInfo.AudioChannel.Encoder = RelayCallee.CodecDetector.AudioDecoderInfo;
                    mediaInfo.AudioChannel.Decoder = RelayCallee.CodecDetector.AudioEncoderInfo;
                    mediaInfo.AudioChannel.RelayedMedia = true;
                }

                if (mediaInfo.VideoChannel != null)
                {
                    mediaInfo.VideoChannel.Encoder = RelayCallee.CodecDetector.VideoDecoderInfo;
                    mediaInfo.VideoChannel.Decoder = RelayCallee.CodecDetector.VideoEncoderInfo;
                    mediaInfo.VideoChannel.RelayedMedia = true;
                }

                return mediaInfo;
            }
        }

        #endregion IMediaInfo

        #region ISession

        /// <summary>
        /// Runs only once. Normal, BlindTransfer and AttendedTransfer each start their own relay
        /// state; any other creation mode leaves the relay state null.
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
        /// Does nothing if the requested state is already current. Otherwise it builds a fresh
        /// state object with the shared arguments and starts it. Because C# lock is reentrant, that
        /// Start may call back into this session on the same thread. States that have no case here
        /// leave the current state unchanged.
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
        /// Both handlers pass the sub-session's new state to whichever relay state object is
        /// current when the event arrives.
        /// </summary>
        private void CallerSession_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85067, "caller", e.SessionState);
                _relayState.Caller_SessionStateChanged(e);
            }
        }

        private void CalleeSession_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85067, "callee", e.SessionState);
                _relayState.Callee_SessionStateChanged(e);
            }
        }

        /// <summary>
        /// The relay state changes first, so the matching relay state object is already running
        /// when the base class applies and publishes the new session state.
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
        /// Like SetSessionState, but it writes the SessionState property directly instead of going
        /// through the base SetSessionState.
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
        /// Maps a session state to a relay state. InCall, CalleeOnHold, CallerOnHold and
        /// OnHoldInactive all map to InCall, OnHold maps to ThirdPartyHold, and Transferring maps
        /// to Transferring. For example, CallerOnHold while the relay is already InCall changes
        /// nothing. Any state that counts as ended also closes both legs' server calls.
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

            if (newState.IsSessionEnded())
            {
                RelayCaller.ClosePBXCall();
                RelayCallee.ClosePBXCall();
            }
        }

        #endregion ISession

        /// <summary>
        /// Order matters: both legs must exist before the connector and the state arguments are
        /// built, because both read RelayCaller and RelayCallee. The starting session state is
        /// copied from the upper session.
        /// </summary>
        public RelaySession(ISessionCall caller, ISessionCall callee, IUpperSession upperSession, SessionDependencies dependencies, SessionVariables sessionVariables, SessionCreationMode sessionCreationMode)
            : base(SubSessionType.Relay, caller, callee, upperSession, dependencies, sessionVariables, upperSession.SessionState)
        {
            _dependencies = dependencies;
            _callFactory = dependencies.PBXCallFactory;
            _relayCallContainer = dependencies.RelayCallContainer;

            SessionCreationMode = sessionCreationMode;

            CreateCallerRelay();
            CreateCalleeRelay();

            _relayConnector = new RelayConnector(RelayCaller, RelayCallee);
            _relayConnector.ConnectCalls();

            _stateArgs = new RelayStateArgs(RelayCaller, RelayCallee, this);
        }
    }
}
