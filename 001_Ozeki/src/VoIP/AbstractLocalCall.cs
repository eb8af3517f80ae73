/*
 * Defines what a call handled on the local side must offer on top of BaseAbstractCall. It declares
 * the actions a concrete call must implement (answer, ring with early media, respond, reject,
 * forward, hold, hang up, transfer, DTMF, INFO and instant messages) and the events those flows
 * report. Notifications come in through the On methods, and each one turns a payload into its
 * matching event. The public On methods can be invoked from outside the class. Transfer-state,
 * answering and starting events can only be fired from this class or its subclasses. Most identity
 * and media properties are writable only by subclasses.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;
    using Ozeki.Media;
    using System;

    public abstract class AbstractLocalCall : BaseAbstractCall, ICall, IBaseCall, IOzBaseCall, IOzPhoneCall
    {
        protected AbstractLocalCall()
        {
        }

        public abstract CallType CallType { get; }

        public virtual SIPAddress TransferInfo { get; protected set; }

        public virtual ICallMediaManager Media { get; protected set; }

        public virtual SIPAddress OtherParty { get; protected set; }

        public virtual PropertyCollection CustomProperties { get; protected set; }

        public bool EnableInBandDTMFDetection { get; set; }

        /// <summary>
        /// These are overridden as auto-properties, so reads and writes through either type reach
        /// this class's storage by virtual dispatch. Subclasses can set them, while outside code
        /// can only read them.
        /// </summary>
        public override string CallID { get; protected set; }

        public override bool IsIncoming { get; protected set; }

        public event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfReceived;

        public event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfStarted;

        public event EventHandler<VoIPEventArgs<InfoData>> InfoDataReceived;

        public event EventHandler<SIPInfoResponse> InfoResponseReceived;

        public event EventHandler<InstantMessage> InstantMessageReceived;

        public event EventHandler<SIPInstantMessageResult> InstantMessageResponseReceived;

        public event EventHandler<VoIPEventArgs<TransferState>> TransferStateChanged;

        public event EventHandler<CallTypeEventArgs> CallTypeChanged;

        public event EventHandler Answering;

        public event EventHandler Starting;

        public abstract bool Answer();

        public abstract bool Answer(CallType callType);

        public abstract bool RingWithEarlyMedia();

        public abstract bool RingWithEarlyMedia(CallType callType);

        public abstract bool Respond(ResponseCodes responseCode);

        public abstract bool Respond(ResponseCodes responseCode, string reasonPhrase);

        public abstract bool Reject();

        public abstract bool Reject(string reason);

        public abstract bool Forward(string target);

        public abstract void ToggleHold();

        public abstract void Hold();

        public abstract void Unhold();

        public abstract void HangUp();

        public abstract void BlindTransfer(string target);

        public abstract void AttendedTransfer(ICall target);

        /// <summary>
        /// The default does nothing, so a replacing call is acted on only where a subclass
        /// overrides this.
        /// </summary>
        public virtual void Replace(AbstractLocalCall call)
        {
        }

        public abstract bool StartDTMFSignal(DtmfNamedEvents signal);

        public abstract bool StartDTMFSignal(DtmfNamedEvents signal, DtmfSignalingMode mode);

        public abstract int StopDTMFSignal(DtmfNamedEvents signal);

        /// <summary>
        /// The delegate is copied to a local before the null check, so an unsubscribe on another
        /// thread between the check and the call cannot leave a null invocation. The DtmfInfo is
        /// wrapped in VoIPEventArgs, and the raisers below follow the same pattern.
        /// </summary>
        public virtual void OnDtmfReceived(DtmfInfo dtmf)
        {
            EventHandler<VoIPEventArgs<DtmfInfo>> dtmfReceived = this.DtmfReceived;
            if (dtmfReceived != null)
            {
                dtmfReceived(this, new VoIPEventArgs<DtmfInfo>(dtmf));
            }
        }

        public virtual void OnDtmfStarted(DtmfInfo dtmf)
        {
            EventHandler<VoIPEventArgs<DtmfInfo>> dtmfStarted = this.DtmfStarted;
            if (dtmfStarted != null)
            {
                dtmfStarted(this, new VoIPEventArgs<DtmfInfo>(dtmf));
            }
        }

        public virtual void OnInfoDataReceived(InfoData infoData)
        {
            EventHandler<VoIPEventArgs<InfoData>> infoDataReceived = this.InfoDataReceived;
            if (infoDataReceived != null)
            {
                infoDataReceived(this, new VoIPEventArgs<InfoData>(infoData));
            }
        }

        /// <summary>
        /// The response object itself is passed as the event argument with no VoIPEventArgs
        /// wrapper, as in the two instant-message raisers that follow.
        /// </summary>
        public virtual void OnInfoResponseReceived(SIPInfoResponse response)
        {
            EventHandler<SIPInfoResponse> infoResponseReceived = this.InfoResponseReceived;
            if (infoResponseReceived != null)
            {
                infoResponseReceived(this, response);
            }
        }

        public virtual void OnInstantMessageReceived(InstantMessage message)
        {
            EventHandler<InstantMessage> instantMessageReceived = this.InstantMessageReceived;
            if (instantMessageReceived != null)
            {
                instantMessageReceived(this, message);
            }
        }

        public virtual void OnInstantMessageResponseReceived(SIPInstantMessageResult result)
        {
            EventHandler<SIPInstantMessageResult> instantMessageResponseReceived = this.InstantMessageResponseReceived;
            if (instantMessageResponseReceived != null)
            {
                instantMessageResponseReceived(this, result);
            }
        }

        /// <summary>
        /// This does not change CallType; it only builds CallTypeEventArgs for subscribers.
        /// </summary>
        public virtual void OnCallTypeChanged(CallType callType)
        {
            EventHandler<CallTypeEventArgs> callTypeChanged = this.CallTypeChanged;
            if (callTypeChanged != null)
            {
                callTypeChanged(this, new CallTypeEventArgs(callType));
            }
        }

        public abstract void ModifyCallType(CallType callType);

        public abstract bool SendInfo(InfoData infoData);

        public abstract bool SendInstantMessage(string content);

        public abstract bool SendInstantMessage(string content, string contentType);

        public abstract bool SendInstantMessage(string content, MimeType contentType);

        /// <summary>
        /// DialParameters keeps its CallType and MediaTypes in step, so a subclass may read either
        /// view.
        /// </summary>
        public abstract DialParameters DialParams { get; set; }

        internal abstract ILocalReferManager LocalTransferManager { get; }

        public abstract void NotifyTransferState(TransferStateChangedEventArgs args);

        public abstract bool StartWithBlindTransfer();

        /// <summary>
        /// This is protected, unlike the raisers above, so transfer-state, answering and starting
        /// events fire only from this class or a subclass. Answering and starting pass
        /// EventArgs.Empty because they carry no data.
        /// </summary>
        protected virtual void OnTransferStateChanged(TransferState transferState)
        {
            EventHandler<VoIPEventArgs<TransferState>> transferStateChanged = this.TransferStateChanged;
            if (transferStateChanged != null)
            {
                transferStateChanged(this, new VoIPEventArgs<TransferState>(transferState));
            }
        }

        protected virtual void OnAnswering()
        {
            EventHandler answering = this.Answering;
            if (answering != null)
            {
                answering(this, System.EventArgs.Empty);
            }
        }

        protected virtual void OnStarting()
        {
            EventHandler starting = this.Starting;
            if (starting != null)
            {
                starting(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// This returns null at this level, so callers must handle null unless a subclass overrides
        /// it.
        /// </summary>
        public override UserSIPInfo GetSIPInfo()
        {
            return null;
        }

        /// <summary>
        /// This is typed as the concrete AbstractCallMediaManager, whereas Media is exposed only as
        /// ICallMediaManager. Both are settable only by subclasses.
        /// </summary>
        public virtual AbstractCallMediaManager InternalMediaManager { get; protected set; }
    }
}
