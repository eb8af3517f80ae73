/*
 * Presents a call media manager whose inner implementation can be swapped while callers keep using
 * the same object. Each overridden member reads from or calls whatever manager `MediaManager`
 * currently holds. Seven events from the inner manager are re-raised through the base class's
 * `On...` methods, so subscribers attach to the wrapper only once. `ReplaceMediaManager` detaches
 * from the old manager, installs the new one, hands it the old one through `Update`, and
 * re-attaches. The `sync` lock is shared only by that swap and `ModifyMediaSession`.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public class CallMediaManagerWrapper : AbstractCallMediaManager
    {
        /// <summary>
        /// Lock object taken only by `ModifyMediaSession` and `ReplaceMediaManager`, so a swap
        /// cannot interleave with a media session modification.
        /// </summary>
        private object sync;

        /// <summary>
        /// The current inner manager, which only `ReplaceMediaManager` changes after construction;
        /// forwarding members read it anew on every call.
        /// </summary>
        public AbstractCallMediaManager MediaManager { get; private set; }

        public CallMediaManagerWrapper(AbstractCallMediaManager mediaManager)
        {
            MediaManager = mediaManager;
            sync = new object();

            // Subscribing here forwards inner events from the start; a null `mediaManager` makes
            // this throw `NullReferenceException`.
            SubscribeToEvents();
        }

        public override IEnumerable<MediaType> SupportedMediaTypes => MediaManager.SupportedMediaTypes;

        public override VideoQuality SentVideoQuality 
        {
            get => MediaManager.SentVideoQuality; 
            set => MediaManager.SentVideoQuality = value;
        }

        public override VideoQuality ReceivedVideoQuality 
        {
            get => MediaManager.ReceivedVideoQuality;
            set => MediaManager.ReceivedVideoQuality = value;
        }

        public override AudioFormat GetAudioFormat(int payloadType)
        {
            return MediaManager.GetAudioFormat(payloadType);
        }

        public override IEnumerable<CodecDescription> GetSupportedCodecs()
        {
            return MediaManager.GetSupportedCodecs();
        }

        public override bool SetChannelConfig(CodecMediaType mediaType, MediaChannelConfig config)
        {
            return MediaManager.SetChannelConfig(mediaType, config);
        }

        public override MediaChannelConfig GetChannelConfig(CodecMediaType mediaType)
        {
            return MediaManager.GetChannelConfig(mediaType);
        }

        public override CodecDescription GetCurrentEncoder(MediaType mediaType)
        {
            return MediaManager.GetCurrentEncoder(mediaType);
        }

        public override void SetInboundVideoTypes(string sourceID, IEnumerable<VideoType> videoTypes)
        {
            MediaManager.SetInboundVideoTypes(sourceID, videoTypes);
        }

        public override void SetInboundAudioTypes(string sourceID, IEnumerable<AudioType> audioTypes)
        {
            MediaManager.SetInboundAudioTypes(sourceID, audioTypes);
        }

        /// <summary>
        /// Keep this list matched with `UnsubscribeFromEvents`; otherwise a replace would leave
        /// handlers on the old manager or forward the new one's events twice.
        /// </summary>
        private void SubscribeToEvents()
        {
            MediaManager.MediaDescriptionChanged += MediaManager_MediaDescriptionChanged;
            MediaManager.MediaDataReceived += MediaManager_MediaDataReceived;
            MediaManager.ChannelConfigChanged += MediaManager_ChannelConfigChanged;
            MediaManager.CallTypeChanged += MediaManager_CallTypeChanged;
            MediaManager.SendingMediaData += MediaManager_SendingMediaData;
            MediaManager.SentVideoQualityChanged += MediaManager_SentVideoQualityChanged;
            MediaManager.ReceivedVideoQualityChanged += MediaManager_ReceivedVideoQualityChanged;
        }

        private void UnsubscribeFromEvents()
        {
            MediaManager.MediaDescriptionChanged -= MediaManager_MediaDescriptionChanged;
            MediaManager.MediaDataReceived -= MediaManager_MediaDataReceived;
            MediaManager.ChannelConfigChanged -= MediaManager_ChannelConfigChanged;
            MediaManager.CallTypeChanged -= MediaManager_CallTypeChanged;
            MediaManager.SendingMediaData -= MediaManager_SendingMediaData;
            MediaManager.SentVideoQualityChanged -= MediaManager_SentVideoQualityChanged;
            MediaManager.ReceivedVideoQualityChanged -= MediaManager_ReceivedVideoQualityChanged;
        }

        private void MediaManager_SendingMediaData(object sender, MediaData e)
        {
            OnSendingMediaData(e);
        }

        /// <summary>
        /// `VoIPEventArgs` handlers pass on only `Item`, because the base `On...` methods take the
        /// bare value.
        /// </summary>
        private void MediaManager_CallTypeChanged(object sender, VoIPEventArgs<IEnumerable<ChannelStateChange>> e)
        {
            OnCallTypeChanged(e.Item);
        }

        private void MediaManager_ChannelConfigChanged(object sender, MediaChannelConfig e)
        {
            OnChannelConfigChanged(e);
        }

        private void MediaManager_MediaDataReceived(object sender, MediaData e)
        {
            OnMediaDataReceived(e);
        }

        private void MediaManager_MediaDescriptionChanged(object sender, MediaDescriptionChangeEventArgs e)
        {
            OnMediaDescriptionChanged(e);
        }

        private void MediaManager_SentVideoQualityChanged(object sender, VoIPEventArgs<VideoQuality> e)
        {
            OnSentVideoQualityChanged(e.Item);
        }

        private void MediaManager_ReceivedVideoQualityChanged(object sender, VoIPEventArgs<VideoQuality> e)
        {
            OnReceivedVideoQualityChanged(e.Item);
        }

        /// <summary>
        /// The getter reads the current inner manager's dictionary, so after a replace it returns
        /// the new manager's instance; values assigned through the empty setter are discarded.
        /// </summary>
        public override ConcurrentDictionary<string, IEnumerable<AudioType>> ConnectedAudioTypes
        {
            get { return MediaManager.ConnectedAudioTypes; }
            protected set { }
        }

        public override ConcurrentDictionary<string, IEnumerable<VideoType>> ConnectedVideoTypes
        {
            get { return MediaManager.ConnectedVideoTypes; }
            protected set { }
        }

        public override ConcurrentDictionary<CodecMediaType, MediaChannelConfig> ChannelConfigs
        {
            get { return MediaManager.ChannelConfigs; }
            protected set { }
        }

        public override void SetSessionManager(IMediaSession sessionManager)
        {
            MediaManager.SetSessionManager(sessionManager);
        }

        public override void SendMediaData(MediaData mediaData)
        {
            MediaManager.SendMediaData(mediaData);
        }

        public override void ReceiveMediaData(MediaData mediaData, int payloadType)
        {
            MediaManager.ReceiveMediaData(mediaData, payloadType);
        }

        /// <summary>
        /// Held under `sync` so `ReplaceMediaManager` cannot change `MediaManager` while the inner
        /// manager is applying the description.
        /// </summary>
        public override void ModifyMediaSession(MediaDescription remoteMediaDescription, CallOptionalHeaders details, bool isRemoteOffer)
        {
            lock (sync)
            {
                MediaManager.ModifyMediaSession(remoteMediaDescription, details, isRemoteOffer);
            }
        }

        public override void OnMediaDescriptionChanged()
        {
            MediaManager.OnMediaDescriptionChanged();
        }

        /// <summary>
        /// The inner manager is closed before detaching, so events it raises while closing still
        /// reach wrapper subscribers.
        /// </summary>
        public override void Close()
        {
            MediaManager.Close();
            UnsubscribeFromEvents();
        }

        public override IEnumerable<MediaType> ActiveMediaTypes => MediaManager.ActiveMediaTypes;

        internal override void Update(AbstractCallMediaManager mediaManager)
        {
            MediaManager.Update(mediaManager);
        }

        /// <summary>
        /// Unsubscribing first means events raised by either manager during the swap are not
        /// forwarded to wrapper subscribers.
        /// </summary>
        public void ReplaceMediaManager(AbstractCallMediaManager mediaManager)
        {
            lock (sync)
            {
                UnsubscribeFromEvents();

                var oldManager = MediaManager;
                MediaManager = mediaManager;
                // `MediaManager` already refers to the new manager here, so the new manager's
                // `Update` receives the old one as its argument.
                MediaManager.Update(oldManager);

                SubscribeToEvents();
            }
        }
    }
}
