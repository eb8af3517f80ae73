/*
 * Event payload carrying one media frame: its bytes, payload type and timestamp. RtpPackets always
 * starts as an empty list. AggregatedMediaPackets stays null until a caller assigns it.
 */
using System;
using System.Collections.Generic;
using Ozeki.Media;
using Ozeki.Common;
namespace Ozeki.Media
{
    public class MediaPacket : EventArgs
    {
        public MediaPacketType MediaPacketType { get; private set; }

        public int PayloadType { get; private set; }

        public byte[] Payload { get; private set; }

        public uint TimeStamp { get; private set; }

        public List<RTPPacket> RtpPackets { get; private set; }

        public List<MediaPacket> AggregatedMediaPackets { get; set; }

        public MediaPacket(MediaPacketType mediaPacketType, byte[] payload, int payloadType, uint timeStamp)
        {
            this.MediaPacketType = mediaPacketType;

            Payload = payload;
            PayloadType = payloadType;
            TimeStamp = timeStamp;

            RtpPackets = new List<RTPPacket>();
        }
    }
}
