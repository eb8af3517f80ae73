/*
 * Handles the audio side of an RTP media channel. Outgoing frames are either queued raw or sent as
 * encoded payload under a payload type that the media strategy looks up. The protected factory
 * hook wraps a payload into AudioData, with a format built from the codec. CheckDecodeRequired
 * works out which negotiated payload types need no decoding, rebuilding that list on every call,
 * so the list reflects only the most recent check.
 */
using System.Collections.Generic;
using System.Linq;
using Ozeki.Media;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class AudioChannel : MediaChannel
    {
        /// <summary>
        /// Payload numbers of strategy codecs whose audio type is shared by every set passed to
        /// CheckDecodeRequired; a new list replaces it on each check.
        /// </summary>
        List<int> _pTypesDecodeNotRequired;

        public AudioChannel() :
            base(MediaType.Audio)
        {
            _pTypesDecodeNotRequired = new List<int>();
            // The logger name carries the channel ID, which is readable here because the base
            // constructor has already run.
            Logger = LogManager.GetLogger("RTP.MediaChannel.Audio." + ChannelID);
        }

        public override void SendMediaData(MediaData mediaData)
        {
            // Media data that is not AudioData is dropped without an error.
            var audioData = mediaData as AudioData;
            if (audioData == null)
                return;

            if (audioData.Format.AudioCodecType == AudioType.Raw)
            {
                // Raw audio skips the payload-type lookup and goes straight to the base queue
                // unchanged.
                EnqueueMediaData(mediaData);
                return;
            }

            // The codec type is mapped to a codec payload type, and the strategy turns that into
            // the payload number used for sending.
            var payloadType = MediaStrategy.GetPayloadType(audioData.Format.AudioCodecType.ToCodecPayloadType());

            SendEncodedMediaData(payloadType, mediaData.Data, mediaData);
        }

        protected override MediaData CreateMediaData(ICodec codec, byte[] data, bool decoded, uint timestamp, int dynamicPayload)
        {
            var mediaDesc = codec.AsCodecDescription();
            mediaDesc.CodecPayloadType = dynamicPayload;

            // Decoded data is always described as Raw; encoded data keeps the codec's own audio
            // type.
            AudioType audioType = decoded ? AudioType.Raw : mediaDesc.CodecType.ToAudioType();
            // Packet length in milliseconds, used whenever it cannot be derived from the bitrate.
            int packetSize = 20;

            if (codec.Bitrate != 0 && audioType != AudioType.G729)
            {
                // Milliseconds are computed from bytes and bits per second, e.g. 160 bytes at
                // 64000 bps gives 160 / 8000 * 1000 = 20. The nonzero bitrate check prevents a
                // division by zero, and G729 keeps the 20 ms default.
                packetSize = (int)((data.Length / (codec.Bitrate / 8d)) * 1000.0d);
            }

            string conf = string.Empty;
            if(codec.MediaType == MediaType.Audio && codec.PayloadType == CodecPayloadType.MPEG4)
            {
                var confCodec = codec as ICodecWithConf;
                // MPEG4 audio always gets a size of 2, replacing any value derived above. It
                // carries the codec's configuration string only when the codec implements
                // ICodecWithConf; otherwise conf stays empty.
                packetSize = 2;

                if(confCodec != null)
                {
                    conf = confCodec.Conf;
                }
            }

            // Sample width is fixed at 16 bits whatever the codec reports.
            return new AudioData(new AudioFormat(codec.SampleRate, codec.Channels, 16, packetSize, audioType, codec.Bitrate, conf), data, timestamp);
        }

        public override bool CheckDecodeRequired(ICollection<IEnumerable<AudioType>> audioTypes)
        {
            _pTypesDecodeNotRequired = new List<int>();

            // An empty collection returns false before FirstOrDefault could yield null.
            if (audioTypes.Count == 0)
                return false;

            var furtherTypes = audioTypes.FirstOrDefault().ToList();

            foreach (var item in audioTypes)
            {
                // The common set starts from the first set and is intersected with each set, the
                // first included, e.g. {PCMU, Raw} and {PCMU} leave {PCMU}.
                furtherTypes = furtherTypes.GetCommonAudioTypes(item);
            }

            // No audio type common to all sets means decoding is required.
            if (furtherTypes.Count == 0)
                return true;

            // If Raw is the only common type, decoding is required.
            if (furtherTypes.Count == 1 && furtherTypes.FirstOrDefault() == AudioType.Raw)
                return true;

            // Without a strategy no payload types can be matched, so decoding is reported as not
            // required.
            if (MediaStrategy == null)
                return false;

            var codecFromStrategy = MediaStrategy.GetCodecDescriptions().ToList();

            // Every audio codec offered by the strategy whose type is in the common set adds its
            // payload number.
            foreach (var furtherType in furtherTypes)
            {
                foreach (var codec in codecFromStrategy)
                {
                    if (codec.MediaType != MediaType.Audio) continue;
                    var audioType = codec.CodecType.ToAudioType();
                    if (furtherType == audioType)
                    {
                        _pTypesDecodeNotRequired.Add(codec.CodecPayloadType);
                    }
                }
            }

            // Decoding is required only when no strategy codec matched a common type.
            return _pTypesDecodeNotRequired.Count == 0;
        }
    }
}
