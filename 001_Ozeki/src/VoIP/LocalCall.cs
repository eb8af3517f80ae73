/*
 * Builds a call whose actions go to per-request managers (INVITE, BYE, CANCEL, REFER, INFO,
 * MESSAGE) and a media manager, all sharing the call's lock, logger, request scheduler and state
 * manager. Public methods such as Start, Answer, HangUp and the transfer and DTMF calls hand their
 * work to one of these managers. The events those managers raise come back out as the call's own
 * events. A single handler watches the state manager, and once the call reaches an ended state it
 * closes every manager and the media channels before listeners are told.
 */
namespace Ozeki.VoIP
{
    using System.Linq;
    using Ozeki.Common;
    using Ozeki.Media;

    /// <summary>
    /// A call that ends on this side and carries its own media session. Each request kind has a
    /// local manager (used by the call's own actions) paired with a session manager (ISessionCall,
    /// used by the session that connects the call to its other party): what one side sends, the
    /// other side receives.
    /// </summary>
    internal class LocalCall : AbstractLocalCall, IInternalLocalCall, ICancelReceiver
    {
        /// <summary>
        /// The local side of each request kind; the matching Session objects are exposed through
        /// Invite, Bye, Transfer, Info and Message.
        /// </summary>
        private readonly ScheduledLocalInviteManager _inviteManager;
        private readonly LocalByeManager _byeManager;
        private readonly SessionCancelManager _cancelManager;
        private readonly ScheduledLocalReferManager _referManager;
        private readonly LocalInfoManager _infoManager;
        private readonly LocalMessageManager _messageManager;
        private readonly CallMediaManager _mediaManager;
        private DialParameters _dialParams;

        /// <summary>
        /// The managers are built in dependency order: the invite manager takes the bye manager,
        /// the refer manager takes both, DtmfManager takes the info manager and the media manager
        /// takes DtmfManager, so moving one of these lines above what it uses would pass a null.
        /// </summary>
        private LocalCall(IExtensionBase owner, string callID, DialParameters dialParams, bool isIncoming, bool sendRinging, IMediaSession mediaSession)
        {
            Logger = LogManager.GetLogger("Local.Call." + callID);
            Sync = new object();
            CallID = callID;
            IsIncoming = isIncoming;
            Owner = owner;
            _dialParams = dialParams;
            DialInfo = dialParams.DialInfo;
            // The caller ID depends on direction: an incoming call shows the caller's ID from the
            // dial info, and an outgoing call shows the owner's own extension ID. The other party
            // is the SIP caller for an incoming call and the dialled address for an outgoing one.
            CallerIDAsCaller = isIncoming ? dialParams.DialInfo.CallerID : owner.ExtensionID;
            OtherParty = isIncoming ? dialParams.DialInfo.SIPCallerID : dialParams.DialInfo.SIPDialed;
            CustomProperties = new PropertyCollection();
            MediaSession = mediaSession;

            CallStateManager = new CallStateManager(Logger);
            // Subscribed before any state is set, so every state change of this call passes
            // through CallStateManager_CallStateChanged, which closes the call on an ended state.
            CallStateManager.CallStateChanged += CallStateManager_CallStateChanged;
            // An incoming call exists because its INVITE is on the way, so it starts in Setup
            // (reported with the next state change).
            if (isIncoming)
                CallStateManager.SetState(CallState.Setup, 0, "Incoming call", false);
            RequestContainer = new CallRequestTaskContainer();
            // The scheduler is named after the logger and works on the same request container;
            // Close shuts down the scheduler and then clears the container.
            CallRequestScheduler = new CallRequestScheduler(Logger.Name, RequestContainer);
            CSequencer = new CSequencer();

            _byeManager = new LocalByeManager(this);
            Bye = _byeManager.Session;

            _cancelManager = new SessionCancelManager(this);
            // Unlike the other request kinds, Cancel is the session cancel manager itself rather
            // than a Session property of a local manager.
            Cancel = _cancelManager;

            _inviteManager = new ScheduledLocalInviteManager(this, sendRinging, _byeManager);
            Invite = _inviteManager.Session;

            _referManager = new ScheduledLocalReferManager(this, _inviteManager, _byeManager);
            Transfer = _referManager.Session;

            _infoManager = new LocalInfoManager(this);
            Info = _infoManager.Session;

            _messageManager = new LocalMessageManager(this);
            Message = _messageManager.Session;
            // Each handler turns a manager event into the call's own event through the base On...
            // methods, so listeners subscribe to the call, not to the managers.
            _messageManager.MessageReceived += (sender, message) => OnInstantMessageReceived(message);
            _messageManager.ResponseReceived += (sender, result) => OnInstantMessageResponseReceived(result);
            _infoManager.InfoReceived += (sender, args) => OnInfoDataReceived(args.Package);
            _infoManager.ResponseReceived += (sender, response) => OnInfoResponseReceived(response);
            _referManager.TransferStateChanged += (sender, args) => OnTransferStateChanged(args.TransferState);

            // DTMF is built on the info manager so that tones can travel as SIP INFO. The
            // manager's start event becomes DtmfStarted, and its end event becomes DtmfReceived.
            DtmfManager = new DtmfManager(_infoManager);
            DtmfManager.DtmfSignalStarted += (sender, dtmf) => OnDtmfStarted(dtmf);
            DtmfManager.DtmfSignalEnded += (sender, dtmf) => OnDtmfReceived(dtmf);

            // The media manager gets the DTMF manager and full video quality, and it is exposed
            // both publicly (Media) and for internal use (InternalMediaManager).
            _mediaManager = new CallMediaManager(mediaSession, DtmfManager, VideoQuality.FULL, Logger);
            Media = _mediaManager;
            InternalMediaManager = _mediaManager;
        }

        /// <summary>
        /// A call this side starts; Start sends its INVITE with a local offer.
        /// </summary>
        public static LocalCall CreateOutgoing(IExtensionBase owner, string callID, DialParameters dialParams, IMediaSession mediaSession)
        {
            return new LocalCall(owner, callID, dialParams, false, false, mediaSession);
        }

        /// <summary>
        /// A call that the other side starts with its INVITE; with sendRinging it answers 180 at
        /// once.
        /// </summary>
        public static LocalCall CreateIncoming(IExtensionBase owner, string callID, DialParameters dialParams, bool sendRinging, IMediaSession mediaSession)
        {
            return new LocalCall(owner, callID, dialParams, true, sendRinging, mediaSession);
        }

        #region IInternalLocalCall

        public object Sync { get; private set; }
        public ILog Logger { get; private set; }
        public IMediaSession MediaSession { get; private set; }
        public CallRequestTaskContainer RequestContainer { get; private set; }
        public CallRequestScheduler CallRequestScheduler { get; private set; }
        public CSequencer CSequencer { get; private set; }
        public DtmfManager DtmfManager { get; private set; }
        public int CheckedLocalCSeq { get; set; }
        public UserSIPInfo OtherPartyInfo { get; set; }
        /// <summary>
        /// Read live from the refer manager, so it reflects the transfer in progress.
        /// </summary>
        public LocalTransferParams TransferParams { get { return _referManager.TransferParams; } }

        public override DialParameters DialParams
        {
            get { return _dialParams; }
            set { _dialParams = value; }
        }

        /// <summary>
        /// The local description is what this call offers to its other party.
        /// </summary>
        public override MediaDescription MediaDescription
        {
            get { return MediaSession.LocalMediaDescription; }
            // The setter ignores its value; the description always comes from the media session.
            protected set { }
        }

        public void SetOtherParty(SIPAddress address)
        {
            OtherParty = address;
        }

        void IInternalLocalCall.OnAnswering()
        {
            OnAnswering();
        }

        /// <summary>
        /// An empty or null custom phrase falls back to the standard phrase for the code.
        /// </summary>
        public string GetReasonPhrase(int code, string customReasonPhrase = null)
        {
            if (!string.IsNullOrEmpty(customReasonPhrase))
                return customReasonPhrase;
            return new SIPReasonPhrases().GetReasonPhrase(code);
        }

        #endregion

        internal override ILocalReferManager LocalTransferManager { get { return _referManager; } }

        public override CallType CallType
        {
            get
            {
                var active = _mediaManager.ActiveMediaTypes.ToList();
                // Media types that are active win; before any media is up (for example while the
                // call is still ringing), the call type comes from the dial parameters' media
                // types.
                return CallTypeEx.ToCallType(active.Count > 0 ? active : _dialParams.MediaTypes);
            }
        }

        public override bool Start()
        {
            OnStarting();
            // OnStarting is raised before the INVITE goes out; true makes the INVITE carry a local
            // offer.
            return _inviteManager.Start(true);
        }

        /// <summary>
        /// Starts without a local offer: the other party's offer comes in the answer.
        /// </summary>
        public override bool StartWithBlindTransfer()
        {
            OnStarting();
            return _inviteManager.Start(false);
        }

        /// <summary>
        /// Answers with the media types of the call.
        /// </summary>
        public override bool Answer()
        {
            return _inviteManager.Answer(_dialParams.MediaTypes.ToList());
        }

        public override bool Answer(CallType callType)
        {
            return _inviteManager.Answer(CallTypeEx.ToMediaTypeList(callType));
        }

        public override bool RingWithEarlyMedia()
        {
            return _inviteManager.AnswerWithEarlyMedia(_dialParams.MediaTypes.ToList());
        }

        public override bool RingWithEarlyMedia(CallType callType)
        {
            return _inviteManager.AnswerWithEarlyMedia(CallTypeEx.ToMediaTypeList(callType));
        }

        public override bool Respond(ResponseCodes responseCode)
        {
            return Respond(responseCode, null);
        }

        public override bool Respond(ResponseCodes responseCode, string reasonPhrase)
        {
            return _inviteManager.SendGenericResponse(responseCode, reasonPhrase);
        }

        public override bool Reject()
        {
            return Reject(null);
        }

        /// <summary>
        /// Rejects the incoming call with 486 Busy Here.
        /// </summary>
        public override bool Reject(string reason)
        {
            // A null reason is passed on to the invite manager as it is.
            return _inviteManager.Reject(ResponseCodes.BusyHere, reason);
        }

        public override bool Forward(string target)
        {
            return _inviteManager.Redirect(target);
        }

        public override void ToggleHold()
        {
            _inviteManager.ToggleHold();
        }

        public override void Hold()
        {
            _inviteManager.Hold();
        }

        public override void Unhold()
        {
            _inviteManager.Unhold();
        }

        /// <summary>
        /// A call in progress sends BYE; an incoming call not yet answered is rejected; an
        /// outgoing call not yet answered is cancelled.
        /// </summary>
        public override void HangUp()
        {
            // Trace by state: a call in progress sends BYE and stops there. Any state outside
            // setup and ringing, such as one that has already ended, does nothing. An incoming
            // call is rejected. An outgoing call is cancelled.
            if (CallStateEx.IsInCall(CallState))
            {
                _byeManager.SendBye();
                return;
            }

            if (!CallStateEx.IsInSetupCall(CallState) && !CallStateEx.IsRinging(CallState))
                return;

            if (IsIncoming)
            {
                Reject();
                return;
            }

            // The CANCEL is handed to the session side, as if it had been received there. The
            // state then becomes Cancelled with code 487, and that change closes the call.
            _cancelManager.OnRequestReceived(new CancelRequestArgs());
            CallStateManager.SetState(CallState.Cancelled, 487, "Cancelled");
        }

        public override void BlindTransfer(string target)
        {
            _referManager.BlindTransfer(target);
        }

        public override void AttendedTransfer(ICall target)
        {
            _referManager.AttendedTransfer(target);
        }

        public override bool StartDTMFSignal(DtmfNamedEvents signal)
        {
            return StartDTMFSignal(signal, DtmfSignalingMode.Auto);
        }

        public override bool StartDTMFSignal(DtmfNamedEvents signal, DtmfSignalingMode mode)
        {
            return DtmfManager.StartDTMFSignal(signal, mode);
        }

        public override int StopDTMFSignal(DtmfNamedEvents signal)
        {
            return DtmfManager.StopDTMFSignal(signal);
        }

        public override void ModifyCallType(CallType callType)
        {
            _inviteManager.ModifyCallType(CallTypeEx.ToMediaTypeList(callType));
        }

        public override bool SendInfo(InfoData infoData)
        {
            return _infoManager.SendInfo(infoData);
        }

        public override bool SendInstantMessage(string content)
        {
            return SendInstantMessage(content, MimeType.Text_Plain);
        }

        public override bool SendInstantMessage(string content, string contentType)
        {
            // Without a known other party, the message is sent with a null recipient.
            string recipient = OtherParty != null ? OtherParty.UserName : null;
            return _messageManager.SendMessage(new InstantMessage(recipient, content, contentType));
        }

        public override bool SendInstantMessage(string content, MimeType contentType)
        {
            return SendInstantMessage(content, contentType.AsString());
        }

        public override void NotifyTransferState(TransferStateChangedEventArgs args)
        {
            _referManager.NotifyTransferState(args);
        }

        /// <summary>
        /// Sends 180 Ringing if the incoming call was created without it.
        /// </summary>
        public void EnsureRinging()
        {
            _inviteManager.EnsureRinging();
        }

        #region ICancelReceiver

        /// <summary>
        /// The other party gave up the call before it was answered.
        /// </summary>
        public void OnRequestReceived(CancelRequestArgs args)
        {
            // A CANCEL that arrives after answering, or after the call has ended, is ignored;
            // otherwise the change to Cancelled triggers Close.
            if (!CallStateEx.IsInSetupCall(CallState) && !CallStateEx.IsRinging(CallState))
                return;
            CallStateManager.SetState(CallState.Cancelled, 487, "Cancelled");
        }

        /// <summary>
        /// Responses to CANCEL need no action on this call.
        /// </summary>
        public void OnResponseReceived(CancelResponseArgs args)
        {
        }

        #endregion

        private void CallStateManager_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            // Closed before the listeners hear of the end, like a SIP call.
            if (CallStateEx.IsCallEnded(e.State))
                Close();
            OnCallStateChanged(e);
        }

        private void Close()
        {
            // Unsubscribed first, so a state change raised while the managers shut down does not
            // run Close a second time.
            CallStateManager.CallStateChanged -= CallStateManager_CallStateChanged;
            _inviteManager.Close();
            _referManager.Close();
            _infoManager.Close();
            DtmfManager.Close();
            CallRequestScheduler.Close();
            RequestContainer.Clear();
            _mediaManager.Close();
            // Media channels are closed last, after the media manager that uses them.
            MediaSession.CloseMediaChannels();
        }
    }
}
