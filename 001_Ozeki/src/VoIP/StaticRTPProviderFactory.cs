/*
 * Maps a media packet type to a newly built packet provider, so state held by a provider, such as
 * a pending frame, is never shared between callers.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    class StaticRTPProviderFactory : IPacketProviderFactory
    {
        public IRTPPacketProvider CreateRTPPacketProvider(MediaPacketType mediaPacketType)
        {
            switch (mediaPacketType)
            {
                case MediaPacketType.H264:
                    return new H264PacketProvider();
                case MediaPacketType.H263Plus:
                    return new H263PlusPacketProvider();
                case MediaPacketType.H263:
                    return new H263PacketProvider();
                case MediaPacketType.RTP_EVENT:
                    return new RTPEventPacketProvider();
                case MediaPacketType.MPEG4:
                    return new MPEG4PacketProvider();
                // Any other type, plain RTP included, gets the pass-through RTPPacketProvider.
                default:
                    return new RTPPacketProvider();
            }
        }

        /// <summary>
        /// Returns a new RTPPacketProvider whatever the arguments.
        /// </summary>
        public IRTPPacketProvider CreateRTPPacketProvider(int channelID, int payloadType)
        {
            return new RTPPacketProvider();
        }
    }
}
