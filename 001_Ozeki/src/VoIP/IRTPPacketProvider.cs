/*
 * Converts media packets to RTP packets and back; one media packet yields a list of RTP packets
 * built from the given SSRC, timestamp and sequence number.
 */
namespace Ozeki.VoIP
{
    using System.Collections.Generic;
    using Ozeki.Media;

    public interface IRTPPacketProvider
    {
        List<RTPPacket> CreateRTPPackets(MediaPacket mediaPacket, uint selfSSRC, uint timeStamp, ushort sequenceNumber);

        MediaPacket CreateMediaPacket(RTPPacket rtpPacket);

        void SetChannelStrategy(ChannelMediaStrategy strategy);
    }
}
