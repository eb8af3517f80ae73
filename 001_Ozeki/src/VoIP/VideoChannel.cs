/*
 * Video media channel built on MediaChannel. It sends already-packetized RTP video through the
 * queue and other video as encoded data under the strategy's payload type. Before base encoding,
 * it sets up configurable encoders from each frame's format. It wraps outgoing payloads in
 * VideoData sized from the codec's decoder config. CheckDecodeRequired finds the video types
 * shared by all consumers and records which strategy video codecs match them in
 * _pTypesDecodeNotRequired, which it rebuilds on each call.
 */
using Ozeki.Media;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    internal class VideoChannel : MediaChannel
    {
        #region Private fields

        /// <summary>
        /// Payload types of strategy video codecs whose video type is common to all consumers;
        /// refilled by each CheckDecodeRequired call.
        /// </summary>
        private List<int> _pTypesDecodeNotRequired;

        #endregion

        public VideoChannel() : base(MediaType.Video, true)
        {
            _pTypesDecodeNotRequired = new List<int>();
            // The channel ID in the logger name keeps each channel's log separate.
            this.Logger = Ozeki.Common.LogManager.GetLogger("RTP.MediaChannel.Video." + this.ChannelID);
        }

        public override void SendMediaData(MediaData mediaData)
        {
            VideoData mediaDataVideo = mediaData as VideoData;

            // Data that is not VideoData is ignored without error.
            if (mediaDataVideo == null)
            {
                return;
            }

            // RTP_Packets data is already packetized and is queued as is; any other codec type is
            // sent as encoded data under the payload type the strategy maps to that codec.
            if (mediaDataVideo.Format.CodecType == VideoType.RTP_Packets)
            {
                EnqueueMediaData(mediaData);
            }
            else
            {
                int payloadType = MediaStrategy.GetPayloadType(mediaDataVideo.Format.CodecType.ToCodecPayloadType());
                SendEncodedMediaData(payloadType, mediaData.Data, mediaData);
            }
        }

        protected override byte[] EncodeMediaData(ICodec codec, MediaData mediaData)
        {
            if (mediaData.MediaType == MediaType.Video)
            {
                // Only codecs that can be configured get the frame's width, height and max frame
                // rate, with 0.2 as the fixed fourth argument; others encode unchanged.
                var codecConfigurable = codec as IVideoCodecConfigurable;
                if (codecConfigurable != null)
                {
                    var videoData = mediaData as VideoData;
                    if (videoData != null)
                        codecConfigurable.SetEncoderConfig(videoData.Format.Resolution.Width,
                            videoData.Format.Resolution.Height, videoData.Format.MaxFramerate, 0.2);
                }
            }

            return base.EncodeMediaData(codec, mediaData);
        }

        protected override MediaData CreateMediaData(ICodec codec, byte[] data, bool decoded, uint timestamp, int dynamicPayload = -1)
        {
            VideoCodecConfig config = GetDecoderConfig(codec);
            CodecDescription codecDescription = codec.AsCodecDescription();

            int width = 0;
            int height = 0;
            double frameRate = 0;

            // Without a configurable codec, width, height and frame rate stay 0, so the result has
            // a 0x0 resolution.
            if (config != null)
            {
                width = config.Width;
                height = config.Height;
                frameRate = config.FrameRate;
            }

            // Decoded data is labelled RTP_Packets, while still-encoded data keeps the codec's own
            // video type; the pixel format is I420 in both cases.
            VideoType systemVideoType = VideoType.RTP_Packets;
            if (!decoded)
            {
                systemVideoType = codecDescription.CodecType.ToVideoType();
            }

            OzResolution resolution = new OzResolution(width, height);

            return new VideoData(new VideoFormat(systemVideoType, frameRate, resolution, OzPixelFormat.I420), data, timestamp);


        }

        public override bool CheckDecodeRequired(ICollection<IEnumerable<VideoType>> videoTypes)
        {

            //reset the video types with no decoder
            _pTypesDecodeNotRequired = new List<int>();


            // With no consumers there is nothing to decode for.
            if (videoTypes.Count == 0)
            {
                return false;
            }

            //start with first dimension types
            var commonVideoTypes = videoTypes.FirstOrDefault().ToList();

            //get all common video types
            foreach (var typesList in videoTypes)
            {
                // The intersection starts with the first list and is narrowed by every list, the
                // first included; for example, {A,B} and {B,C} leave {B}.
                commonVideoTypes = VideoTypeHelper.GetCommonVideoTypes(commonVideoTypes, typesList);
            }

            //if we have 0 that means a decode will be required
            if (commonVideoTypes.Count == 0)
            {
                return true;
            }

            //video packets means that we don't know the type and need to decode it
            if (commonVideoTypes.Count == 1 && commonVideoTypes.FirstOrDefault() == VideoType.RTP_Packets)
            {
                return true;
            }

            // Without a strategy there are no codecs to match, so this returns false with the list
            // left empty.
            if (MediaStrategy == null)
            {
                return false;
            }

            var listCodecDescriptions = MediaStrategy.GetCodecDescriptions().ToList();

            // Each common type is checked against every video codec, and each match adds its
            // payload type; the method returns true only when no codec matched.
            foreach (var videoType in commonVideoTypes)
            {
                foreach (var codecDescription in listCodecDescriptions)
                {
                    if (codecDescription.MediaType != MediaType.Video)
                    {
                        continue;
                    }

                    VideoType systemVideoType = codecDescription.CodecType.ToVideoType();
                    if (videoType == systemVideoType)
                    {
                        //decode not required
                        _pTypesDecodeNotRequired.Add(codecDescription.CodecPayloadType);
                    }
                }
            }
            //if we have 0 then a decode will be required
            return _pTypesDecodeNotRequired.Count == 0;
        }

        #region Private methods

        private static VideoCodecConfig GetDecoderConfig(ICodec codec)
        {
            // Codecs that are not IVideoCodecConfigurable yield null, which CreateMediaData treats
            // as zero size and frame rate.
            IVideoCodecConfigurable videoCodec = codec as IVideoCodecConfigurable;

            if (videoCodec != null)
            {
                return videoCodec.GetDecoderConfig();
            }

            return null;
        }


        #endregion
    }
}
