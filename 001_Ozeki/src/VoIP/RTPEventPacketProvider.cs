using Ozeki.Media;
using Ozeki.Common;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// This class is responsible for creating rtp event packets from media packets, for example dtmf signals.
    /// </summary>
    class RTPEventPacketProvider : IRTPPacketProvider
    {
        /// <summary>
        /// Creates rtp event packets from media packets.
        /// </summary>
        /// <param name="mediaPacket"></param>
        /// <param name="selfSSRC"></param>
        /// <param name="timeStamp"></param>
        /// <param name="sequenceNumber"></param>
        /// <returns></returns>
        public List<RTPPacket> CreateRTPPackets(MediaPacket mediaPacket, uint selfSSRC, uint timeStamp, ushort sequenceNumber)
        {
            List<RTPPacket> result = new List<RTPPacket>();

            byte[] payload = mediaPacket.Payload;
            int payloadType = mediaPacket.PayloadType;

            // End bit of the event
            bool endbit = ((payload[1] >> 7) != 0);

            uint marker = 0;
            // The first packet of an event sets the marker and fixes the timestamp; every later
            // packet of that event, including the end packet, reuses that timestamp.
            if (!_signalling && !endbit)
            {
                marker = 1;
                _dtmfTimeStamp = mediaPacket.TimeStamp;
                _signalling = true;
            }

            // The end packet clears the state, so the next event starts with a marker again.
            if (endbit)
            {
                _signalling = false;
            }

            RTPPacket rtpPacket = new RTPPacket();
            rtpPacket.SetPayload(payload, payload.Length);
            rtpPacket.PayloadType = payloadType;
            rtpPacket.SequenceNumber = ++sequenceNumber;
            rtpPacket.Marker = marker;
            rtpPacket.Timestamp = _dtmfTimeStamp;
            rtpPacket.SSRCIdentifier = selfSSRC;

            result.Add(rtpPacket);

            return result;
        }

        /// <summary>
        /// creates media packets from rtp packets.
        /// </summary>
        /// <param name="rtpPacket"></param>
        /// <returns></returns>
        public MediaPacket CreateMediaPacket(RTPPacket rtpPacket)
        {
            return new MediaPacket(MediaPacketType.RTP_EVENT, rtpPacket.Payload, rtpPacket.PayloadType, rtpPacket.Timestamp);
        }

        public void SetChannelStrategy(ChannelMediaStrategy strategy)
        {
            
        }

        public RTPEventPacketProvider()
        {
            _dtmfTimeStamp = 0;
        }

        private bool _signalling;
        private uint _dtmfTimeStamp;
    }
}
