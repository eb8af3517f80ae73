/*
 * Tracks which codecs a session call uses in each direction for audio and video. Incoming encoded
 * packets set the decoder descriptions, up to 21 per media type, after which further packets of
 * that type are ignored. SelectCodec records the encoder description for the codec it picks. Media
 * description changes restart packet counting when any channel can send, and clear a media type's
 * descriptions when its channel has port 0. The constructor subscribes to the call's media events,
 * and Close must be called to unsubscribe.
 */
using Ozeki.Common;
using Ozeki.Media;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    public class CodecDetector
    {
        /// <summary>
        /// Call whose media description and media events are watched; set once in the constructor.
        /// </summary>
        private IPBXSessionCall _call;
        /// <summary>
        /// Counters are shared between the packet handler and CheckStop and are zeroed only by
        /// Reset.
        /// </summary>
        private int _audioPacketCounter;
        private int _videoPacketCounter;

        /// <summary>
        /// A counter must exceed this, reaching 21, before packets of that media type are ignored.
        /// </summary>
        private const int _packetLimit = 20;

        public CodecDescription AudioEncoderInfo { get; private set; }
        public CodecDescription AudioDecoderInfo { get; private set; }
        public CodecDescription VideoEncoderInfo { get; private set; }
        public CodecDescription VideoDecoderInfo { get; private set; }

        public CodecDetector(IPBXSessionCall call)
        {
            _call = call;
            Reset();
            _call.Media.MediaDescriptionChanged += Call_MediaDescriptionChanged;
        }

        /// <summary>
        /// Zeroes both counters so packet sampling starts over; codec descriptions found so far are
        /// kept.
        /// </summary>
        private void Reset()
        {
            _audioPacketCounter = 0;
            _videoPacketCounter = 0;
            StartCaptureEncodedMedia();
        }

        /// <summary>
        /// Scans channels in order. The first channel that can send triggers Reset and ends the
        /// scan, so channels after it are not checked for port 0. Because the mode check comes
        /// first, a sending channel with port 0 resets counting instead of clearing its media type.
        /// </summary>
        private void Call_MediaDescriptionChanged(object sender, MediaDescriptionChangeEventArgs e)
        {
            if (_call.MediaDescription == null)
                return;

            foreach (MediaChannelDescription mediaChannel in _call.MediaDescription.MediaChannels)
            {
                if (mediaChannel.CommunicationMode == CommunicationMode.SendReceive
                    || mediaChannel.CommunicationMode == CommunicationMode.SendOnly)
                {
                    Reset();
                    return;
                }

                if (mediaChannel.Port == 0)
                {
                    if (mediaChannel.MediaType == MediaType.Audio)
                    {
                        AudioDecoderInfo = null;
                        AudioEncoderInfo = null;
                    }

                    if (mediaChannel.MediaType == MediaType.Video)
                    {
                        VideoEncoderInfo = null;
                        VideoDecoderInfo = null;
                    }
                }
            }
        }

        /// <summary>
        /// With a limit of 20, packets are handled while the counter is 0 through 20, so 21 are
        /// handled and the 22nd onward returns early. The first handled packet sets the
        /// description. Later ones replace it only when the payload type differs, so the last
        /// differing payload type seen wins. Packets of other media types are ignored.
        /// </summary>
        private void Call_EncodedMediaDataReceived(object sender, EncodedMediaData e)
        {
            EncodedMediaData data = (EncodedMediaData)e;

            if (data.CodecDescription.MediaType == MediaType.Audio)
            {
                if (_audioPacketCounter > _packetLimit)
                    return;
 
                _audioPacketCounter++;
                // CheckStop runs after the increment, so it sees a count that includes this
                // packet.
                CheckStop();
                if (AudioDecoderInfo == null)
                {
                    AudioDecoderInfo = data.CodecDescription;
                    return;
                }

                if (AudioDecoderInfo.CodecPayloadType != data.CodecDescription.CodecPayloadType)
                    AudioDecoderInfo = data.CodecDescription;
            }
            else if (data.CodecDescription.MediaType == MediaType.Video)
            {
                if (_videoPacketCounter > _packetLimit)
                    return;

                _videoPacketCounter++;
                CheckStop();
                if (VideoDecoderInfo == null)
                {
                    VideoDecoderInfo = data.CodecDescription;
                    return;
                }

                if (VideoDecoderInfo.CodecPayloadType != data.CodecDescription.CodecPayloadType)
                    VideoDecoderInfo = data.CodecDescription;
            }
        }

        /// <summary>
        /// Calls StopCaptureEncodedMedia once one media type has passed the limit while the other
        /// has received no packet at all, for example 21 audio packets and 0 video packets.
        /// </summary>
        private void CheckStop()
        {
            if (_audioPacketCounter > _packetLimit && _videoPacketCounter == 0)
                StopCaptureEncodedMedia();

            if (_videoPacketCounter > _packetLimit && _audioPacketCounter == 0)
                StopCaptureEncodedMedia();
        }

        /// <summary>
        /// Detaches the handler added by the constructor; removing a handler that is no longer
        /// attached does nothing, so a repeated call does not fail on the unsubscription.
        /// </summary>
        internal void Close()
        {
            _call.Media.MediaDescriptionChanged -= Call_MediaDescriptionChanged;
            StopCaptureEncodedMedia();
        }

        private void StartCaptureEncodedMedia()
        {
            StopCaptureEncodedMedia();
        }

        private void StopCaptureEncodedMedia()
        {
        }

        /// <summary>
        /// Picks the first offered format, or null for an empty sequence, and records it as the
        /// encoder description for its media type. A format of any other media type is returned
        /// without being recorded.
        /// </summary>
        public CodecInfo SelectCodec(IEnumerable<CodecInfo> formats)
        {
            CodecInfo selectedCodec = formats.FirstOrDefault();
            if (selectedCodec != null)
            {
                if (selectedCodec.MediaType == CodecMediaType.Audio)
                    AudioEncoderInfo = selectedCodec.ToCodecDescription();
                else if (selectedCodec.MediaType == CodecMediaType.Video)
                    VideoEncoderInfo = selectedCodec.ToCodecDescription();
            }
            return selectedCodec;
        }
    }
}
