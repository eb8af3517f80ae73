/*
 * Abstract base for a call's media manager: it declares the events a call raises for media
 * description, media data, channel configuration, call type and video quality, and three
 * concurrent dictionaries that derived classes fill and read. The protected On... methods are the
 * only way these events are raised, so derived classes call them instead of invoking the events.
 * Each raiser copies the delegate into a local before the null check, so a handler removed on
 * another thread between the check and the call cannot cause a null invocation. Derived classes
 * supply codec lookup, sending and receiving, session renegotiation and shutdown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public abstract class AbstractCallMediaManager : ICallMediaManager
    {
        public event EventHandler<MediaDescriptionChangeEventArgs> MediaDescriptionChanged;
        public event EventHandler<MediaData> MediaDataReceived;
        public event EventHandler<MediaData> SendingMediaData;
        public event EventHandler<MediaChannelConfig> ChannelConfigChanged;
        public event EventHandler<VoIPEventArgs<IEnumerable<ChannelStateChange>>> CallTypeChanged;
        public event EventHandler<VoIPEventArgs<VideoQuality>> SentVideoQualityChanged;
        public event EventHandler<VoIPEventArgs<VideoQuality>> ReceivedVideoQualityChanged;

        /// <summary>
        /// Accepted audio types per source ID; each source's entry is replaced whole, never merged
        /// with earlier values.
        /// </summary>
        public virtual ConcurrentDictionary<string, IEnumerable<AudioType>> ConnectedAudioTypes { get; protected set; }
        public virtual ConcurrentDictionary<string, IEnumerable<VideoType>> ConnectedVideoTypes { get; protected set; }
        /// <summary>
        /// Channel configuration per codec media type; derived classes read and update it, and the
        /// protected setter lets them replace the whole map.
        /// </summary>
        public virtual ConcurrentDictionary<CodecMediaType, MediaChannelConfig> ChannelConfigs { get; protected set; }

        public abstract IEnumerable<MediaType> SupportedMediaTypes { get; }
        public abstract VideoQuality SentVideoQuality { get; set; }
        public abstract VideoQuality ReceivedVideoQuality { get; set; }

        /// <summary>
        /// The base constructor runs before any derived constructor body, so all three dictionaries
        /// are non-null by the time derived code touches them.
        /// </summary>
        protected AbstractCallMediaManager()
        {
            ConnectedAudioTypes = new ConcurrentDictionary<string,IEnumerable<AudioType>>();
            ConnectedVideoTypes = new ConcurrentDictionary<string,IEnumerable<VideoType>>();
            ChannelConfigs = new ConcurrentDictionary<CodecMediaType, MediaChannelConfig>();
        }

        protected void OnMediaDescriptionChanged(MediaDescriptionChangeEventArgs args)
        {
            var handler = MediaDescriptionChanged;
            if (handler != null)
                handler(this, args);
        }

        protected void OnChannelConfigChanged(MediaChannelConfig args)
        {
            var handler = ChannelConfigChanged;
            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// An empty sequence raises nothing. A null sequence throws from Any(), and a lazy sequence
        /// is enumerated once here and again by any handler that reads it.
        /// </summary>
        protected void OnCallTypeChanged(IEnumerable<ChannelStateChange> channelInfos)
        {
            if (!channelInfos.Any())
                return;

            var handler = CallTypeChanged;
            if (handler != null)
                handler(this, new VoIPEventArgs<IEnumerable<ChannelStateChange>>(channelInfos));
        }

        /// <summary>
        /// Virtual so a derived class can filter or wrap incoming data before or instead of raising
        /// the event.
        /// </summary>
        protected virtual void OnMediaDataReceived(MediaData mediaData)
        {
            var handler = MediaDataReceived;
            if (handler != null)
                handler(this, mediaData);
        }

        protected virtual void OnSendingMediaData(MediaData mediaData)
        {
            var handler = SendingMediaData;
            if (handler != null)
                handler(this, mediaData);
        }

        protected void OnSentVideoQualityChanged(VideoQuality quality)
        {
            var handler = SentVideoQualityChanged;
            if (handler != null)
                handler(this, new VoIPEventArgs<VideoQuality>(quality));
        }

        protected void OnReceivedVideoQualityChanged(VideoQuality quality)
        {
            var handler = ReceivedVideoQualityChanged;
            if (handler != null)
                handler(this, new VoIPEventArgs<VideoQuality>(quality));
        }

        public abstract AudioFormat GetAudioFormat(int payloadType);
        public abstract IEnumerable<CodecDescription> GetSupportedCodecs();
        public abstract bool SetChannelConfig(CodecMediaType mediaType, MediaChannelConfig codecOrder);
        public abstract MediaChannelConfig GetChannelConfig(CodecMediaType mediaType);
        public abstract CodecDescription GetCurrentEncoder(MediaType mediaType);
        public abstract void SetInboundVideoTypes(string sourceID, IEnumerable<VideoType> videoTypes);
        public abstract void SetInboundAudioTypes(string sourceID, IEnumerable<AudioType> audioTypes);
        public abstract void OnMediaDescriptionChanged();
        public abstract void SetSessionManager(IMediaSession sessionManager);
        public abstract void SendMediaData(MediaData mediaData);
        public abstract void ReceiveMediaData(MediaData mediaData, int payloadType);
        public abstract void ModifyMediaSession(MediaDescription remoteMediaDescription, CallOptionalHeaders details, bool isRemoteOffer);
        /// <summary>
        /// Internal to the assembly; implementations copy another manager's configurations and
        /// inbound type lists into this one.
        /// </summary>
        internal abstract void Update(AbstractCallMediaManager mediaManager);
        public abstract void Close();
        public abstract IEnumerable<MediaType> ActiveMediaTypes { get; }
    }
}
