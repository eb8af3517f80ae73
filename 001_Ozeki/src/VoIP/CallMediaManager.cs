/*
 * Connects a call's media handling to a media session. Channel configs and each source's inbound
 * audio and video types are stored here and pushed to the session's channels once those channels
 * exist. A config set before its channel exists waits in a pending map, which SetSessionManager
 * and ModifyMediaSession apply. Incoming media arrives through the session's MediaDataReceived
 * event and passes through ReceiveMediaData, which sends DTMF audio to the DtmfManager and raises
 * OnMediaDataReceived for other audio and for video. Outgoing media goes through SendMediaData to
 * the channel for its type. Close unsubscribes from the session and clears the stored state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public class CallMediaManager : AbstractCallMediaManager
    {
        /// <summary>
        /// Stays null until SetSessionManager gets a non-null session and is never replaced after
        /// that; while it is null, most members return an empty list or null, or do nothing.
        /// </summary>
        private IMediaSession _sessionManager;
        private ILog Logger;
        private VideoQuality sentVideoQuality;
        private VideoQuality receivedVideoQuality;
        private DtmfManager _dtmfManager;
        /// <summary>
        /// Lock shared by SetChannelConfig, both SetInbound methods and SetPendingConfig, so config
        /// and inbound-type updates do not interleave.
        /// </summary>
        private object _sync;
        /// <summary>
        /// Configs whose media channel did not exist when they were set. Each media type holds at
        /// most one entry, and a later config replaces an earlier one.
        /// </summary>
        private Dictionary<CodecMediaType, MediaChannelConfig> _pendingConfigs;
        /// <summary>
        /// Rebuilt on every SetInboundAudioTypes call as the distinct union of the types from all
        /// sources, in first-seen order.
        /// </summary>
        private ConcurrentList<AudioType> _inboundAudioTypes;
        private ConcurrentList<VideoType> _inboundVideoTypes;

        public CallMediaManager(IMediaSession sessionManager, DtmfManager dtmfManager, VideoQuality sentVideoQuality, ILog logger)
        {
            _dtmfManager = dtmfManager;
            Logger = logger;
            _sync = new object();
            _pendingConfigs = new Dictionary<CodecMediaType, MediaChannelConfig>();
            _inboundAudioTypes = new ConcurrentList<AudioType>();
            _inboundVideoTypes = new ConcurrentList<VideoType>();

            // A null session leaves the manager idle until SetSessionManager is called again with
            // a real session.
            SetSessionManager(sessionManager);

            // The sent quality starts at the value passed in; the received quality starts at FULL.
            this.sentVideoQuality = sentVideoQuality;
            receivedVideoQuality = VideoQuality.FULL;
        }

        /// <summary>
        /// Comes from the remote side's media types, so it is empty until a session exists.
        /// </summary>
        public override IEnumerable<MediaType> SupportedMediaTypes
        {
            get
            {
                if (_sessionManager == null)
                    return new List<MediaType>();

                return _sessionManager.GetRemoteMediaTypes();
            }
        }

        public override VideoQuality SentVideoQuality
        {
            get { return sentVideoQuality; }
            // The change event is raised on every assignment, even when the value is unchanged.
            set
            {
                sentVideoQuality = value;
                OnSentVideoQualityChanged(sentVideoQuality);
            }
        }

        public override VideoQuality ReceivedVideoQuality
        {
            get { return receivedVideoQuality; }
            set
            {
                receivedVideoQuality = value;
                OnReceivedVideoQualityChanged(receivedVideoQuality);
            }
        }

        public override AudioFormat GetAudioFormat(int payloadType)
        {
            if (_sessionManager == null)
                return null;
            
            return _sessionManager.MediaStrategy.GetAudioFormat(payloadType);
        }

        public override IEnumerable<CodecDescription> GetSupportedCodecs()
        {
            if (_sessionManager == null)
                return new List<CodecDescription>();

            return _sessionManager.MediaStrategy.GetCodecDescriptions();
        }

        /// <summary>
        /// The config is always recorded in ChannelConfigs first. With no session or no channel for
        /// the type, it is queued as pending and true is returned without raising the change event.
        /// Otherwise the session's result is returned, and OnChannelConfigChanged fires only when
        /// that result is true.
        /// </summary>
        public override bool SetChannelConfig(CodecMediaType mediaType, MediaChannelConfig config)
        {
            lock (_sync)
            {
                // The update delegate ignores the old value, so the latest config always replaces
                // the earlier one.
                ChannelConfigs.AddOrUpdate(mediaType, config
                    , (m, o) =>
                    {
                        return config;
                    });

                if (_sessionManager == null)
                {
                    AddPendingConfig(mediaType, config);
                    return true;
                }

                var channel = _sessionManager.GetMediaChannel(mediaType.AsMediaType());
                if (channel == null)
                {
                    AddPendingConfig(mediaType, config);
                    return true;
                }

                var result = _sessionManager.SetChannelConfig(mediaType, config);
                if (result)
                {
                    OnChannelConfigChanged(config);
                }

                return result;
            }
        }

        /// <summary>
        /// Returns null when nothing is stored for the type; the new instance is only a placeholder
        /// that TryGetValue overwrites through its out argument.
        /// </summary>
        public override MediaChannelConfig GetChannelConfig(CodecMediaType mediaType)
        {
            var result = new MediaChannelConfig();
            if (ChannelConfigs.TryGetValue(mediaType, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Callers already hold _sync. Example: setting AUDIO config A and then B before a channel
        /// exists leaves only B pending.
        /// </summary>
        private void AddPendingConfig(CodecMediaType mediaType, MediaChannelConfig config)
        {
            if (!_pendingConfigs.ContainsKey(mediaType))
                _pendingConfigs.Add(mediaType, config);
            else
                _pendingConfigs[mediaType] = config;
        }

        /// <summary>
        /// Returns the codec selected on the channel for this type, or null when there is no
        /// session or no channel.
        /// </summary>
        public override CodecDescription GetCurrentEncoder(MediaType mediaType)
        {
            if (_sessionManager == null)
                return null;
              
            var mediaChannel = _sessionManager.GetMediaChannel(mediaType);

            if (mediaChannel != null)
                return mediaChannel.CodecConfig.SelectedCodec;
            
            return null;
        }

        /// <summary>
        /// Replaces this source's list, rebuilds the union of all sources' types, then asks the
        /// video channel to recheck whether decoding is needed. Example: if source a has [X] and
        /// source b has [X, Y], the union is [X, Y].
        /// </summary>
        public override void SetInboundVideoTypes(string sourceID, IEnumerable<VideoType> videoTypes)
        {
            lock (_sync)
            {
                // A null list is logged as "null". It is then stored as an empty list.
                var types = videoTypes == null ? "null" : string.Join(",", videoTypes.Select(type => type.ToString()).ToArray());
                LogManager.LogWithCode(Logger, 70035, sourceID, MediaType.VIDEO, types);

                ConnectedVideoTypes.AddOrUpdate(sourceID, videoTypes ?? Enumerable.Empty<VideoType>(), (k, v) => { return videoTypes ?? Enumerable.Empty<VideoType>(); });
                // A new list is assigned instead of clearing the old one, so a reader holding the
                // previous list keeps its contents.
                _inboundVideoTypes = new ConcurrentList<VideoType>();
                foreach (var item in ConnectedVideoTypes.Values)
                {
                    foreach (var inner in item)
                    {
                        if (!_inboundVideoTypes.Contains(inner))
                            _inboundVideoTypes.Add(inner);
                    }
                }

                SetVideoChannelDecodeRequired();
            }
        }

        /// <summary>
        /// Same steps as SetInboundVideoTypes, applied to audio: a null list is logged as "null"
        /// and stored as empty, the union is rebuilt, and the audio channel is rechecked.
        /// </summary>
        public override void SetInboundAudioTypes(string sourceID, IEnumerable<AudioType> audioTypes)
        {
            lock (_sync)
            {
                var types = audioTypes == null ? "null" : string.Join(",", audioTypes.Select(type => type.ToString()).ToArray());
                LogManager.LogWithCode(Logger, 70035, sourceID, MediaType.AUDIO, types);

                ConnectedAudioTypes.AddOrUpdate(sourceID, audioTypes ?? Enumerable.Empty<AudioType>(), (k, v) => { return audioTypes ?? Enumerable.Empty<AudioType>(); });
                _inboundAudioTypes = new ConcurrentList<AudioType>();
                foreach (var item in ConnectedAudioTypes.Values)
                {
                    foreach (var inner in item)
                    {
                        if (!_inboundAudioTypes.Contains(inner))
                            _inboundAudioTypes.Add(inner);
                    }
                }

                SetAudioChannelDecodeRequired();
            }
        }

        /// <summary>
        /// Only the first non-null session is accepted; later calls return without doing anything.
        /// After subscribing to the session's events, it applies pending configs, runs both decode
        /// checks and reassigns the sent quality.
        /// </summary>
        public override void SetSessionManager(IMediaSession sessionManager)
        {
            if (sessionManager == null)
                return;

            if (_sessionManager != null)
                return;

            _sessionManager = sessionManager;
            _sessionManager.MediaDataReceived += MediaChannel_MediaDataReceived;
            _sessionManager.MediaChannelCreated += MediaChannel_Created;
            LogManager.LogWithCode(Logger, 70033, "Session manager set");

            SetPendingConfig();
            SetAudioChannelDecodeRequired();
            SetVideoChannelDecodeRequired();

            // Assigning through the property raises OnSentVideoQualityChanged with the current
            // value now that a session exists.
            SentVideoQuality = sentVideoQuality;
        }

        /// <summary>
        /// Drops the data without error when there is no session, when the session cannot send this
        /// media type, or when no channel exists for it. Listeners see OnSendingMediaData before
        /// the channel sends.
        /// </summary>
        public override void SendMediaData(MediaData mediaData)
        {
            if (_sessionManager == null)
                return;

            var mediaType = mediaData.MediaType;

            if (!_sessionManager.CanSendMedia(mediaType))
                return;

            var mediaChannel = _sessionManager.GetMediaChannel(mediaType);

            if (mediaChannel == null)
                return;

            OnSendingMediaData(mediaData);
            mediaChannel.SendMediaData(mediaData);
        }

        /// <summary>
        /// Audio in the DTMF format goes only to the DtmfManager, together with its RTP payload
        /// type, and is not raised as received media. Other audio and all video raise
        /// OnMediaDataReceived. Data whose object is not the class matching its media type is
        /// dropped, and other media types are ignored.
        /// </summary>
        public override void ReceiveMediaData(MediaData mediaData, int payloadType)
        {
            if (!_sessionManager.CanReceiveMedia(mediaData.MediaType))
                return;

            if (mediaData.MediaType == MediaType.AUDIO)
            {
                var audioData = mediaData as AudioData;
                if (audioData == null)
                    return;

                if (audioData.Format.AudioCodecType == AudioType.DTMF)
                {
                    _dtmfManager.ReceiveRTPEvent(audioData.Data, payloadType);
                    return;
                }

                OnMediaDataReceived(mediaData);
                return;
            }

            if (mediaData.MediaType == MediaType.VIDEO)
            {
                var videoData = mediaData as VideoData;
                if (videoData == null)
                    return;

                OnMediaDataReceived(mediaData);
                return;
            }
        }

        /// <summary>
        /// Refreshes the DTMF channels from the session's local and remote descriptions. When
        /// headers are given, it updates the preferred DTMF signalling from their allowed methods.
        /// It then brings configs and decode state in line with the renegotiated session and raises
        /// the description-changed event.
        /// </summary>
        public override void ModifyMediaSession(MediaDescription remoteMediaDescription, CallOptionalHeaders details, bool isRemoteOffer)
        {
            if (_sessionManager == null)
                return;

            var channel = _sessionManager.GetMediaChannel(MediaType.AUDIO);
            _dtmfManager.UpdateDTMFChannels(_sessionManager.LocalMediaDescription, _sessionManager.RemoteMediaDescription, channel);
            // Captured before the update, so a change in auto mode can be detected and logged.
            var preDtmfMode = _dtmfManager.AutoMode;
            if (details != null)
            {
                _dtmfManager.UpdatePreferredSignallingMode(details.AllowedMethods);
                if (preDtmfMode != _dtmfManager.AutoMode)
                {
                    LogManager.LogWithCode(Logger, 70031, _dtmfManager.AutoMode);
                }
            }

            foreach (var item in SupportedMediaTypes)
            {
                // TryAdd only adds a default config for a remote media type that has none yet;
                // configs already set are not overwritten.
                ChannelConfigs.TryAdd(item.AsCodecType(), new MediaChannelConfig());
            }
            SetPendingConfig();
            SetAudioChannelDecodeRequired();
            SetVideoChannelDecodeRequired();
            OnMediaDescriptionChanged();
        }

        public override void OnMediaDescriptionChanged()
        {
            // The event arguments carry the session's current local and remote descriptions and
            // its codec list.
            var descriptionArgs = new MediaDescriptionChangeEventArgs(_sessionManager.LocalMediaDescription, 
                                                                        _sessionManager.RemoteMediaDescription, 
                                                                        _sessionManager.MediaStrategy.GetCodecDescriptions());
            OnMediaDescriptionChanged(descriptionArgs);
        }

        public override void Close()
        {
            // Handlers are removed before the channels close, so events raised while closing no
            // longer reach this manager.
            if (_sessionManager != null)
            {
                _sessionManager.MediaDataReceived -= MediaChannel_MediaDataReceived;
                _sessionManager.MediaChannelCreated -= MediaChannel_Created;
                _sessionManager.CloseMediaChannels();
            }

            if (_dtmfManager != null)
                _dtmfManager.Close();

            if (_pendingConfigs != null)
                _pendingConfigs.Clear();

            _inboundAudioTypes.Clear();
            _inboundVideoTypes.Clear();
            ConnectedVideoTypes.Clear();
            ConnectedAudioTypes.Clear();

            LogManager.LogWithCode(Logger, 70033, "Media manager closed");
        }

        public override IEnumerable<MediaType> ActiveMediaTypes
        {
            get { return GetActiveMediaTypes(); }
        }

        /// <summary>
        /// Copies another manager's configs and per-source media types into this one through the
        /// public setters. That way, each value is either applied to an existing channel or queued
        /// as pending.
        /// </summary>
        internal override void Update(AbstractCallMediaManager mediaManager)
        {
            foreach (var item in mediaManager.ChannelConfigs)
            {
                 SetChannelConfig(item.Key, item.Value);
            }

            foreach (var item in mediaManager.ConnectedAudioTypes)
            {
                SetInboundAudioTypes(item.Key, item.Value);
            }
            SetAudioChannelDecodeRequired();

            foreach (var item in mediaManager.ConnectedVideoTypes)
            {
                SetInboundVideoTypes(item.Key, item.Value);
            }
            SetVideoChannelDecodeRequired();
        }

        /// <summary>
        /// When a channel is created, only the decode check for that channel's media type is rerun.
        /// </summary>
        void MediaChannel_Created(object sender, MediaChannelCreatedEventArgs e)
        {
            LogManager.LogWithCode(Logger, 70036, e.Channel.MediaType);

            if (e.Channel.MediaType == MediaType.VIDEO)
                SetVideoChannelDecodeRequired();

            if (e.Channel.MediaType == MediaType.AUDIO)
                SetAudioChannelDecodeRequired();
        }

        void MediaChannel_MediaDataReceived(object sender, MediaDataReceivedEventArgs e)
        {
            ReceiveMediaData(e.MediaData, e.PayloadType);
        }

        /// <summary>
        /// Each pending config whose channel now exists is set directly on that channel, without
        /// raising OnChannelConfigChanged; configs still lacking a channel stay pending. Both
        /// callers have already ensured a session exists.
        /// </summary>
        private void SetPendingConfig()
        {
            lock (_sync)
            {
                if (_pendingConfigs.Count == 0)
                    return;

                // Applied keys are removed only after the loop, because changing a Dictionary
                // while enumerating it throws InvalidOperationException.
                var removable = new List<CodecMediaType>();
                foreach (var item in _pendingConfigs)
                {
                    var channel = _sessionManager.GetMediaChannel(item.Key.AsMediaType());
                    if (channel == null)
                        continue;

                    channel.SetChannelConfig(item.Value);
                    removable.Add(item.Key);
                }

                foreach (var item in removable)
                {
                    _pendingConfigs.Remove(item);
                }
            }
        }

        private void SetVideoChannelDecodeRequired()
        {
            if (_sessionManager == null)
                return;

            var channel = _sessionManager.GetMediaChannel(MediaType.VIDEO);
            if (channel == null)
                return;

            // The channel receives every source's type list separately, not the merged union; the
            // result is only logged.
            var result = channel.CheckDecodeRequired(ConnectedVideoTypes.Values);
            LogManager.LogWithCode(Logger,70034, MediaType.VIDEO, result);
        }

        private void SetAudioChannelDecodeRequired()
        {
            if (_sessionManager == null)
                return;

            var channel = _sessionManager.GetMediaChannel(MediaType.AUDIO);
            if (channel == null)
                return;

            var result = channel.CheckDecodeRequired(ConnectedAudioTypes.Values);
            LogManager.LogWithCode(Logger, 70034, MediaType.AUDIO, result);
        }

        /// <summary>
        /// Returns the media types active on both the local and the remote description, in local
        /// order. A missing description counts as empty, which makes the result empty. A type
        /// listed twice on one side is added once for each matching pair.
        /// </summary>
        private IEnumerable<MediaType> GetActiveMediaTypes()
        {
            var result = new List<MediaType>();
            IEnumerable<MediaType> remote = new List<MediaType>();
            if (_sessionManager.RemoteMediaDescription != null)
            {
                remote = _sessionManager.RemoteMediaDescription.ActiveMediaTypes;
            }

            IEnumerable<MediaType> local = new List<MediaType>();
            if (_sessionManager.LocalMediaDescription != null)
            {
                local = _sessionManager.LocalMediaDescription.ActiveMediaTypes;
            }

            foreach (var localPart in local)
            {
                foreach (var remotePart in remote)
                {
                    if (remotePart.Equals(localPart))
                        result.Add(remotePart);
                }
            }

            return result;
        }
    }
}
