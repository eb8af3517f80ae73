/*
 * Wraps another local call. Every getter reads straight from the wrapped call, and every action is
 * passed to it and returns its result. The constructor subscribes to the inner call's events and
 * raises each one again through this object's On... methods, so listeners of the wrapper hear
 * everything the inner call reports. Owner and DialParams are the only values the wrapper writes
 * through. The other protected setters discard their value.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;
    using Ozeki.Media;
    using System;
    using System.ComponentModel;

    /// <summary>
    /// A local call that passes every action to the call it wraps and raises that call's events
    /// as its own, so a derived wrapper can step in through the virtual On... methods (state
    /// changes, starting, answering).
    /// </summary>
    public class LocalCallWrapper : AbstractLocalCall
    {
        public AbstractLocalCall InnerCall { get; private set; }

        /// <summary>
        /// Fourteen inner events are hooked here. Leaving one out would silence that event for
        /// anyone listening on the wrapper.
        /// </summary>
        public LocalCallWrapper(AbstractLocalCall call)
        {
            InnerCall = call;
            InnerCall.CallStateChanged += InnerCall_CallStateChanged;
            InnerCall.Redirected += InnerCall_Redirected;
            InnerCall.Forwarding += InnerCall_Forwarding;
            InnerCall.DtmfReceived += InnerCall_DtmfReceived;
            InnerCall.DtmfStarted += InnerCall_DtmfStarted;
            InnerCall.InfoDataReceived += InnerCall_InfoDataReceived;
            InnerCall.InfoResponseReceived += InnerCall_InfoResponseReceived;
            InnerCall.InstantMessageReceived += InnerCall_InstantMessageReceived;
            InnerCall.InstantMessageResponseReceived += InnerCall_InstantMessageResponseReceived;
            InnerCall.TransferStateChanged += InnerCall_TransferStateChanged;
            InnerCall.CallTypeChanged += InnerCall_CallTypeChanged;
            InnerCall.Answering += InnerCall_Answering;
            InnerCall.Starting += InnerCall_Starting;
            InnerCall.PropertyChanged += InnerCall_PropertyChanged;
        }

        #region State and parts of the inner call

        /// <summary>
        /// The wrapper stores no state of its own, so each read reflects the inner call at that
        /// moment.
        /// </summary>
        public override CallState CallState { get { return InnerCall.CallState; } }
        public override CallError CallError { get { return InnerCall.CallError; } }
        public override string ReasonOfState { get { return InnerCall.ReasonOfState; } }
        /// <summary>
        /// The empty protected setters mean a base-class assignment has no effect; the value shown
        /// is always the inner call's.
        /// </summary>
        public override string CallID { get { return InnerCall.CallID; } protected set { } }
        public override bool IsAnswered { get { return InnerCall.IsAnswered; } }
        public override DialInfo DialInfo { get { return InnerCall.DialInfo; } protected set { } }
        public override bool IsIncoming { get { return InnerCall.IsIncoming; } protected set { } }
        /// <summary>
        /// Unlike the other properties, setting Owner changes the inner call's owner.
        /// </summary>
        public override IExtensionBase Owner { get { return InnerCall.Owner; } set { InnerCall.Owner = value; } }
        public override string CallerIDAsCaller { get { return InnerCall.CallerIDAsCaller; } protected set { } }
        /// <summary>
        /// The state manager is the inner call's own, so the wrapper has no separate state machine.
        /// </summary>
        public override CallStateManager CallStateManager { get { return InnerCall.CallStateManager; } protected set { } }
        public override IInviteManager Invite { get { return InnerCall.Invite; } protected set { } }
        public override IByeManager Bye { get { return InnerCall.Bye; } protected set { } }
        public override ICancelManager Cancel { get { return InnerCall.Cancel; } protected set { } }
        public override IInfoManager Info { get { return InnerCall.Info; } protected set { } }
        public override IReferManager Transfer { get { return InnerCall.Transfer; } protected set { } }
        public override IInDialogInstantMessageManager Message { get { return InnerCall.Message; } protected set { } }
        public override MediaDescription MediaDescription { get { return InnerCall.MediaDescription; } protected set { } }
        public override CallType CallType { get { return InnerCall.CallType; } }
        public override SIPAddress TransferInfo { get { return InnerCall.TransferInfo; } protected set { } }
        public override ICallMediaManager Media { get { return InnerCall.Media; } protected set { } }
        public override SIPAddress OtherParty { get { return InnerCall.OtherParty; } protected set { } }
        public override PropertyCollection CustomProperties { get { return InnerCall.CustomProperties; } protected set { } }
        public override AbstractCallMediaManager InternalMediaManager { get { return InnerCall.InternalMediaManager; } protected set { } }
        /// <summary>
        /// Setting DialParams on the wrapper replaces the inner call's dial parameters.
        /// </summary>
        public override DialParameters DialParams { get { return InnerCall.DialParams; } set { InnerCall.DialParams = value; } }
        /// <summary>
        /// Internal transfer logic reaches the inner call's refer manager through this.
        /// </summary>
        internal override ILocalReferManager LocalTransferManager { get { return InnerCall.LocalTransferManager; } }

        public override void UpdateMediaDescription(MediaDescription mediaDescription)
        {
            InnerCall.UpdateMediaDescription(mediaDescription);
        }

        public override UserSIPInfo GetSIPInfo()
        {
            return InnerCall.GetSIPInfo();
        }

        #endregion

        #region Actions passed to the inner call

        /// <summary>
        /// Each action returns exactly what the inner call returns, so a false or error result
        /// shows up unchanged.
        /// </summary>
        public override bool Start() { return InnerCall.Start(); }
        public override bool StartWithBlindTransfer() { return InnerCall.StartWithBlindTransfer(); }
        public override bool Answer() { return InnerCall.Answer(); }
        public override bool Answer(CallType callType) { return InnerCall.Answer(callType); }
        public override bool RingWithEarlyMedia() { return InnerCall.RingWithEarlyMedia(); }
        public override bool RingWithEarlyMedia(CallType callType) { return InnerCall.RingWithEarlyMedia(callType); }
        public override bool Respond(ResponseCodes responseCode) { return InnerCall.Respond(responseCode); }
        public override bool Respond(ResponseCodes responseCode, string reasonPhrase) { return InnerCall.Respond(responseCode, reasonPhrase); }
        public override bool Reject() { return InnerCall.Reject(); }
        public override bool Reject(string reason) { return InnerCall.Reject(reason); }
        public override bool Forward(string target) { return InnerCall.Forward(target); }
        public override void ToggleHold() { InnerCall.ToggleHold(); }
        public override void Hold() { InnerCall.Hold(); }
        public override void Unhold() { InnerCall.Unhold(); }
        /// <summary>
        /// How the call ends (BYE, reject or cancel) is decided by the inner call's own state.
        /// </summary>
        public override void HangUp() { InnerCall.HangUp(); }
        public override void BlindTransfer(string target) { InnerCall.BlindTransfer(target); }
        /// <summary>
        /// A target that the softphone handed out (a ProtectedPhoneCall) is given as the call it
        /// wraps, the call that its session knows.
        /// </summary>
        public override void AttendedTransfer(ICall target)
        {
            var handedOut = target as ProtectedPhoneCall;
            // Any other target, including a plain call, is passed on unchanged.
            InnerCall.AttendedTransfer(handedOut != null ? handedOut.InnerCall : target);
        }
        /// <summary>
        /// Replace is passed on unchanged to the inner call.
        /// </summary>
        public override void Replace(AbstractLocalCall call) { InnerCall.Replace(call); }
        public override bool StartDTMFSignal(DtmfNamedEvents signal) { return InnerCall.StartDTMFSignal(signal); }
        public override bool StartDTMFSignal(DtmfNamedEvents signal, DtmfSignalingMode mode) { return InnerCall.StartDTMFSignal(signal, mode); }
        /// <summary>
        /// Returns the inner call's result for stopping the tone.
        /// </summary>
        public override int StopDTMFSignal(DtmfNamedEvents signal) { return InnerCall.StopDTMFSignal(signal); }
        public override void ModifyCallType(CallType callType) { InnerCall.ModifyCallType(callType); }
        public override bool SendInfo(InfoData infoData) { return InnerCall.SendInfo(infoData); }
        public override bool SendInstantMessage(string content) { return InnerCall.SendInstantMessage(content); }
        public override bool SendInstantMessage(string content, string contentType) { return InnerCall.SendInstantMessage(content, contentType); }
        public override bool SendInstantMessage(string content, MimeType contentType) { return InnerCall.SendInstantMessage(content, contentType); }
        public override void NotifyTransferState(TransferStateChangedEventArgs args) { InnerCall.NotifyTransferState(args); }

        #endregion

        #region Events of the inner call raised as this call's

        /// <summary>
        /// Each handler drops the inner sender and re-raises with this wrapper's On... method,
        /// unwrapping VoIPEventArgs to its Item where needed (a DtmfReceived carrying a DtmfInfo
        /// passes that DtmfInfo on).
        /// </summary>
        private void InnerCall_CallStateChanged(object sender, CallStateChangedArgs e) { OnCallStateChanged(e); }
        private void InnerCall_Redirected(object sender, RedirectionInfo e) { OnRedirected(e); }
        private void InnerCall_Forwarding(object sender, DiversionInfo e) { OnForwarding(e); }
        private void InnerCall_DtmfReceived(object sender, VoIPEventArgs<DtmfInfo> e) { OnDtmfReceived(e.Item); }
        private void InnerCall_DtmfStarted(object sender, VoIPEventArgs<DtmfInfo> e) { OnDtmfStarted(e.Item); }
        private void InnerCall_InfoDataReceived(object sender, VoIPEventArgs<InfoData> e) { OnInfoDataReceived(e.Item); }
        private void InnerCall_InfoResponseReceived(object sender, SIPInfoResponse e) { OnInfoResponseReceived(e); }
        private void InnerCall_InstantMessageReceived(object sender, InstantMessage e) { OnInstantMessageReceived(e); }
        private void InnerCall_InstantMessageResponseReceived(object sender, SIPInstantMessageResult e) { OnInstantMessageResponseReceived(e); }
        private void InnerCall_TransferStateChanged(object sender, VoIPEventArgs<TransferState> e) { OnTransferStateChanged(e.Item); }
        /// <summary>
        /// Only the new call type is carried over, taken out of the event args.
        /// </summary>
        private void InnerCall_CallTypeChanged(object sender, CallTypeEventArgs e) { OnCallTypeChanged(e.CallType); }
        private void InnerCall_Answering(object sender, EventArgs e) { OnAnswering(); }
        private void InnerCall_Starting(object sender, EventArgs e) { OnStarting(); }
        /// <summary>
        /// Property names are passed on unchanged, so a change in the inner call looks like a
        /// change of the same property on the wrapper.
        /// </summary>
        private void InnerCall_PropertyChanged(object sender, PropertyChangedEventArgs e) { OnPropertyChanged(e.PropertyName); }

        #endregion
    }
}
