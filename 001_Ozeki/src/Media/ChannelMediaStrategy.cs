using System.Collections.Generic;
using System.Linq;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.Media
{
    /// <summary>
    /// Represent media strategy related to a RTP media channel.
    /// </summary>
    public class ChannelMediaStrategy
    {
        /// <summary>
        /// Local incoming codecs.
        /// </summary>
        Dictionary<int, ICodec> _localCodecs;
        /// <summary>
        /// Remote outgoing codecs.
        /// </summary>
        Dictionary<int, ICodec> _remoteCodecs;
        /// <summary>
        /// Audio formats by payload type.
        /// </summary>
        Dictionary<int, AudioFormat> _audioFormats;
        /// <summary>
        /// Video formats by payload type.
        /// </summary>
        Dictionary<int, VideoFormat> _videoFormats;
        /// <summary>
        /// Codec descriptions.
        /// </summary>
        List<CodecDescription> _codecDescriptions;
        /// <summary>
        /// Parameters related to payload types.
        /// </summary>
        Dictionary<int, object> _parameters;

        /// <summary>
        /// Gets the media type of the channel mediastrategy.
        /// </summary>
        public MediaType MediaType { get; private set; }

        /// <summary>
        /// Gets the channel ID.
        /// </summary>
        public int ChannelID { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <c>ChannelMediaStrategy</c> class.
        /// </summary>
        /// <param name="localCodecs">List of local incomming codecs.</param>
        /// <param name="remoteCodecs">List of remote outgoing codecs.</param>
        public ChannelMediaStrategy(int channelID, MediaType mediaType, Dictionary<int, ICodec> localCodecs, Dictionary<int, ICodec> remoteCodecs, Dictionary<int, object> parameters = null)
        {
            this.MediaType = mediaType;
            this.ChannelID = channelID;
            _localCodecs = localCodecs;
            _remoteCodecs = remoteCodecs;
            _parameters = parameters ?? new Dictionary<int, object>();
            _audioFormats = new Dictionary<int, AudioFormat>();
            _videoFormats = new Dictionary<int, VideoFormat>();
            _codecDescriptions = new List<CodecDescription>();
            SetMediaInfoList();
        }

        /// <summary>
        /// Sets the codec descriptions and the format lists from strategy.
        /// </summary>
        void SetMediaInfoList()
        {
            foreach (var mediaKvp in _remoteCodecs)
            {
                var payloadType = mediaKvp.Key;
                var codec = mediaKvp.Value;
                // The description is given the payload type from the map key, which is the
                // negotiated type, rather than the codec's own.
                var codecDescription = codec.AsCodecDescription();
                codecDescription.CodecPayloadType = payloadType;
                // Telephone-event is skipped after the description is built. It therefore never
                // appears in the descriptions or formats, although GetRemoteCodec still returns
                // it.
                if(codec.EncodingName == "telephone-event") continue;
                _codecDescriptions.Add(codecDescription);
                switch (codec.MediaType)
                {
                    case MediaType.Audio:
                        // Audio formats assume 16-bit samples. The codec's PayloadType is cast
                        // straight to AudioType, so the two enums must line up.
                        AudioFormat af = new AudioFormat(
                            codec.SampleRate, codec.Channels, 16, codec.PacketizationTime,
                            (AudioType)codec.PayloadType, 0, "");
                        // For a duplicate payload type the first format is kept. This continue
                        // still leaves that entry's description added a second time.
                        if(_audioFormats.ContainsKey(payloadType)) continue;
                        _audioFormats.Add(payloadType, af);
                        break;
                    case MediaType.Video:
						var cfCodec = codec as IVideoCodecConfigurable;
						// Video codecs that cannot be configured get a description but no video
						// format.
						if (cfCodec != null)
						{
							var vcfg = cfCodec.GetEncoderConfig();
							var vf = new VideoFormat(codec.PayloadType, vcfg.FrameRate, new Ozeki.OzResolution(vcfg.Width, vcfg.Height), Ozeki.OzPixelFormat.ARGB);
							if (!_videoFormats.ContainsKey(payloadType))
								_videoFormats.Add(payloadType, vf);
						}
						break;
                    default:
                        break;
                }
            }


        }

        public bool AddParameter(int payloadType, object parameter)
        {
            // Parameters are write-once per payload type. A second add returns false and leaves
            // the first value in place.
            if (_parameters.ContainsKey(payloadType)) return false;
            _parameters.Add(payloadType, parameter);
            return true;
        }

        public object GetParameter(int payloadType)
        {
            if (_parameters.ContainsKey(payloadType) == false) return null;
            return _parameters[payloadType];
        }

        /// <summary>
        /// Retrieves a remote codec by payloadtype.
        /// </summary>
        public ICodec GetRemoteCodec(int payloadType)
        {

            if (_remoteCodecs.ContainsKey(payloadType) == false) return null;
            return _remoteCodecs[payloadType];
        }

        /// <summary>
        /// Retrieves a local codec by payload type.
        /// </summary>
        public ICodec GetLocalCodec(int payloadType)
        {
            if (_localCodecs.ContainsKey(payloadType) == false) return null;
            return _localCodecs[payloadType];
        }
        
        /// <summary>
        /// Retrieves an audio format by payload type.
        /// </summary>
        public AudioFormat GetAudioFormat(int payloadType)
        {
            if (_audioFormats.ContainsKey(payloadType) == false) return null;
            return _audioFormats[payloadType];
        }

        /// <summary>
        /// Retrieves an video format by payload type.
        /// </summary>
        public VideoFormat GetVideoFormat(int payloadType)
        {
            if (_videoFormats.ContainsKey(payloadType) == false) return null;
            return _videoFormats[payloadType];
        }

        /// <summary>
        /// Gets all codec descriptios.
        /// </summary>
        public IEnumerable<CodecDescription> GetCodecDescriptions()
        {
            return _codecDescriptions;
        }

        /// <summary>
        /// Creates a local media packet type by payload type.
        /// </summary>
        public MediaPacketType CreateLocalMediaPacketType(int payloadType)
        {
            // Local and remote codecs are looked up separately because the two sides may map the
            // same payload number to different codecs.
            var c = GetLocalCodec(payloadType);
            if (c == null) return MediaPacketType.Unknown;
            return CreateMediaPacketType(c);
        }

        /// <summary>
        /// Creates a remote media packet type by payloadtype.
        /// </summary>
        public MediaPacketType CreateRemoteMediaPacketType(int payloadType)
        {
            var c = GetRemoteCodec(payloadType);
            if(c == null) return MediaPacketType.Unknown;
            return CreateMediaPacketType(c);
        }

        /// <summary>
        /// Creates media packet type from codec.
        /// </summary>
        /// <param name="codec">The codec for media packet type creation.</param>
        MediaPacketType CreateMediaPacketType(ICodec codec)
        {
            // Matching is case-sensitive on the exact encoding name. Any unlisted name, including
            // every audio codec, becomes plain RTP.
            switch (codec.EncodingName)
            {
                case "H264":
                    return MediaPacketType.H264;
                case "MP4V-ES":
                    return MediaPacketType.MPEG4;
                case "H263-1998":
                    return MediaPacketType.H263Plus;
                case "H263":
                    return MediaPacketType.H263;
                case "telephone-event":
                    return MediaPacketType.RTP_EVENT;
                default:
                    return MediaPacketType.RTP;
            }
        }

        /// <summary>
        /// Retrieves a payload type by codec payload type.
        /// </summary>
        /// <param name="codecPayloadType">Payload type of the codec.</param>
        public int GetPayloadType(CodecPayloadType codecPayloadType)
        {
            // The first matching description wins, in offer order. If none matches, the result is
            // -1.
            foreach (var c in _codecDescriptions)
            {
                if(c.CodecType == codecPayloadType) return c.CodecPayloadType;
            }
            return -1;
        }
    }
}
