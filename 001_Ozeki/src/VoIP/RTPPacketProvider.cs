using Ozeki.Media;
using Ozeki.Common;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// This class is responsible for creating RTP packets from media packets and media packets from RTP packets.
    /// </summary>
    public class RTPPacketProvider : IRTPPacketProvider 
    {
        /// <summary>
        /// Creates RTP packets from media packets.
        /// </summary>
        /// <param name="mediaPacket"></param>
        /// <param name="selfSSRC"></param>
        /// <param name="timeStamp"></param>
        /// <param name="sequenceNumber"></param>
        /// <returns></returns>
        public virtual List<RTPPacket> CreateRTPPackets(MediaPacket mediaPacket, uint selfSSRC, uint timeStamp, ushort sequenceNumber)
        {
            List<RTPPacket> result = new List<RTPPacket>();

            byte[] payload = mediaPacket.Payload;
            int payloadType = mediaPacket.PayloadType;

            uint marker = 0;
            // Only the first packet this instance ever sends is marked, not the first of each
            // talkspurt.
            if (_firstPacket)
            {
                marker = 1;
                _firstPacket = false;
            }

            RTPPacket rtpPacket = new RTPPacket();
            rtpPacket.SetPayload(payload, payload.Length);
            rtpPacket.PayloadType = payloadType;
            rtpPacket.SequenceNumber = ++sequenceNumber;
            rtpPacket.Marker = marker;
            // The timestamp comes from the media packet; the timeStamp argument is ignored.
            rtpPacket.Timestamp = mediaPacket.TimeStamp;
            rtpPacket.SSRCIdentifier = selfSSRC;

            result.Add(rtpPacket);

            return result;
        }

        /// <summary>
        /// Creates media packets from RTP packets.
        /// </summary>
        /// <param name="rtpPacket"></param>
        /// <returns></returns>
        public virtual MediaPacket CreateMediaPacket(RTPPacket rtpPacket)
        {
            return new MediaPacket(MediaPacketType.RTP, rtpPacket.Payload, rtpPacket.PayloadType, rtpPacket.Timestamp);
        }

        public void SetChannelStrategy(ChannelMediaStrategy strategy)
        {
            
        }

        public RTPPacketProvider()
        {
            _firstPacket = true;
        }

        private bool _firstPacket;
    }
}
