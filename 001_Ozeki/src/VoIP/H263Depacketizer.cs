/*
 * Rebuilds one H.263 frame from a run of RTP packets that share a timestamp. It hands back a
 * MediaPacket only when a packet with the marker bit arrives; every other call returns null. The
 * pending frame lives in one field guarded by a lock, so calls from several threads join the same
 * frame.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    class H263Depacketizer
    {
        public H263Depacketizer()
        {
            sync = new object();
        }

        public MediaPacket CreateMediaPacket(RTPPacket rtpPacket)
        {
            lock (sync)
            {
                if (rtpPacket.Payload.Length == 0)
                {
                    return null;
                }
                // A new timestamp starts a fresh frame and drops any unfinished one.
                if (h263Packet == null || h263Packet.Timestamp != rtpPacket.Timestamp)
                {
                    h263Packet = new H263Packet(rtpPacket.Timestamp, rtpPacket.Payload);
                }
                else
                {
                    h263Packet.Add(new H263Packet(rtpPacket.Timestamp, rtpPacket.Payload));
                }

                // If Marker is set, the H263Packet is completed and can be sent.
                if (rtpPacket.Marker == IsMarked)
                {
                    MediaPacket mediaPacket = new MediaPacket(MediaPacketType.H263, h263Packet.CompletedPacket, rtpPacket.PayloadType, rtpPacket.Timestamp);
                    h263Packet = null;
                    return mediaPacket;
                }
           
                return null;
            }
        }

        private const uint IsMarked = 1;
        private H263Packet h263Packet;
        private object sync;
    }
}
