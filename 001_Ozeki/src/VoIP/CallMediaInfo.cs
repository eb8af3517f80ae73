/*
 * Summarizes a media description as an SRTP mode, a call type, the list of channel media types,
 * and one audio and one video channel record. FromMediaDescription walks the channels once,
 * collecting presence flags and codecs, then picks the call type from what it saw. The NAT
 * traversal method stays None when built from a description.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;
    using Ozeki.Media;
    using Ozeki.Network;
    using System.Collections.Generic;
    using System.Linq;

    [System.Obsolete("Refactor: majd ezt is egysegesre kellene tenni a LocalCall-nal")]
    public class CallMediaInfo
    {
        public SRTPMode SRTPMode { get; private set; }

        public CallType CallType { get; private set; }

        public NatTraversalMethod NatTraversalMethod { get; private set; }

        public List<MediaType> MediaTypes { get; internal set; }

        public CallMediaChannelInfo AudioChannel { get; private set; }

        public CallMediaChannelInfo VideoChannel { get; private set; }


        public CallMediaInfo() : this(SRTPMode.None, Ozeki.VoIP.CallType.Audio, NatTraversalMethod.None) { }

        public CallMediaInfo(SRTPMode srtpMode, CallType callType, NatTraversalMethod natTraversalMethod)
        {
            SRTPMode = srtpMode;
            CallType = callType;
            NatTraversalMethod = natTraversalMethod;
            MediaTypes = new List<MediaType>();
        }

        public static CallMediaInfo FromMediaDescription(MediaDescription mediaDescription)
        {
            // Starts from the same defaults as the parameterless constructor, so both a null
            // description and one with no channels yield Audio with SRTP None.
            var MediaInfo = new CallMediaInfo(SRTPMode.None, Ozeki.VoIP.CallType.Audio, NatTraversalMethod.None);

            if (mediaDescription == null)
            {
                return MediaInfo;
            }
            bool hasAudio = false;
            bool hasVideo = false;
            foreach (var channelDesc in mediaDescription.MediaChannels)
            {
                // Every channel's type is appended, so two audio channels produce a list with
                // Audio in it twice.
                MediaInfo.MediaTypes.Add(channelDesc.MediaType);
                if (channelDesc.MediaType == MediaType.Audio)
                {
                    hasAudio = true;
                }
                if (channelDesc.MediaType == MediaType.Video)
                {
                    hasVideo = true;
                }
                // One RTP/SAVP channel is enough to set Prefer, and nothing later in the loop sets
                // it back to None.
                if (channelDesc.MediaProtocol == MediaProtocol.RTP_SAVP)
                {
                    MediaInfo.SRTPMode = SRTPMode.Prefer;
                }
                // The first listed codec serves as both encoder and decoder; with no codecs this
                // is the type's default value.
                var encoder = channelDesc.SupportedCodecs.FirstOrDefault();
                // Each audio channel replaces the previous record, so with several audio channels
                // the last one wins; the same holds for video below.
                if (channelDesc.MediaType == MediaType.Audio)
                {
                    MediaInfo.AudioChannel = new CallMediaChannelInfo(MediaType.Audio)
                    {
                        Encoder = encoder,
                        Decoder = encoder,
                    };
                }
                if (channelDesc.MediaType == MediaType.Video)
                {
                    MediaInfo.VideoChannel = new CallMediaChannelInfo(MediaType.Video)
                    {
                        Encoder = encoder,
                        Decoder = encoder,
                    };
                }
            }
            CallType callType;
            // Example: audio plus video gives AudioVideo; audio only, or no channels at all, gives
            // Audio; video only gives Video. Channels of other media types alone also give Audio.
            if (hasAudio && hasVideo)
            {
                callType = Ozeki.VoIP.CallType.AudioVideo;
            }
            else if (!hasVideo)
            {
                callType = Ozeki.VoIP.CallType.Audio;
            }
            else
            {
                callType = Ozeki.VoIP.CallType.Video;
            }
            MediaInfo.CallType = callType;
            return MediaInfo;
        }
    }
}
