/*
 * Manages a call's media: the supported and active media types, sent and received video quality,
 * codecs and per-channel configuration, and sending media data. Events report changes to the media
 * description, channel configuration and video quality in either direction, as well as received
 * media data.
 */
namespace Ozeki.VoIP
{
    using System;
    using System.Collections.Generic;
    using Ozeki.Media;

    public interface ICallMediaManager
    {
        IEnumerable<MediaType> SupportedMediaTypes { get; }

        VideoQuality SentVideoQuality { get; set; }

        VideoQuality ReceivedVideoQuality { get; set; }

        IEnumerable<MediaType> ActiveMediaTypes { get; }

        event EventHandler<MediaDescriptionChangeEventArgs> MediaDescriptionChanged;
        event EventHandler<MediaData> MediaDataReceived;
        event EventHandler<MediaChannelConfig> ChannelConfigChanged;

        event EventHandler<VoIPEventArgs<VideoQuality>> SentVideoQualityChanged;
        event EventHandler<VoIPEventArgs<VideoQuality>> ReceivedVideoQualityChanged;

        /// <summary>
        /// Maps a payload type number to its audio format.
        /// </summary>
        AudioFormat GetAudioFormat(int payloadType);

        IEnumerable<CodecDescription> GetSupportedCodecs();

        bool SetChannelConfig(CodecMediaType channelMediaType, MediaChannelConfig config);

        CodecDescription GetCurrentEncoder(MediaType mediaType);
        
        void SendMediaData(MediaData mediaData);

        /// <summary>
        /// Inbound video and audio types are set separately for each source ID.
        /// </summary>
        void SetInboundVideoTypes(string sourceID, IEnumerable<VideoType> videoType);
        void SetInboundAudioTypes(string sourceID, IEnumerable<AudioType> audioType);

        MediaChannelConfig GetChannelConfig(CodecMediaType codecMediaType);
    }
}
