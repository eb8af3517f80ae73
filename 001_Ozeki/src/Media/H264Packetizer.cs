using System;
using System.Collections.Generic;

namespace Ozeki.Media
{
    /// <summary>
    /// Packs an H.264 frame in Annex B form (NAL units behind 00 00 01 or 00 00 00 01 start codes)
    /// into RTP packets (RFC 6184, packetization mode 1): a NAL unit that fits goes in one packet,
    /// a larger one is cut into FU-A fragments.
    /// </summary>
    public class H264Packetizer
    {
        /// <summary>
        /// Largest RTP payload, as for the H.263 packets.
        /// </summary>
        private const int MaxPayloadSize = 1400;

        /// <summary>
        /// All packets carry the frame's own timestamp; the timestamp argument is ignored. The
        /// sequence number is pre-incremented and the last packet of the frame gets the marker.
        /// Data without a start code is taken as one NAL unit.
        /// </summary>
        public List<RTPPacket> CreateRTPPackets(MediaPacket mediaPacket, uint selfSSRC, uint timestamp, ushort sequenceNumber)
        {
            var rtpPackets = new List<RTPPacket>();
            foreach (var nalUnit in Split(mediaPacket.Payload))
            {
                if (nalUnit.Length <= MaxPayloadSize)
                {
                    rtpPackets.Add(CreateRTPPacket(mediaPacket, selfSSRC, ++sequenceNumber, nalUnit));
                    continue;
                }

                // FU indicator: F and NRI of the NAL header, type 28. FU header: S, E and the
                // NAL unit type. The NAL header itself is not sent.
                byte indicator = (byte)((nalUnit[0] & 0xE0) | 28);
                int index = 1;
                while (index < nalUnit.Length)
                {
                    int length = Math.Min(MaxPayloadSize - 2, nalUnit.Length - index);
                    var payload = new byte[length + 2];
                    payload[0] = indicator;
                    payload[1] = (byte)(nalUnit[0] & 0x1F);
                    if (index == 1)
                        payload[1] |= 0x80;
                    if (index + length == nalUnit.Length)
                        payload[1] |= 0x40;
                    Array.Copy(nalUnit, index, payload, 2, length);
                    rtpPackets.Add(CreateRTPPacket(mediaPacket, selfSSRC, ++sequenceNumber, payload));
                    index += length;
                }
            }

            if (rtpPackets.Count > 0)
                rtpPackets[rtpPackets.Count - 1].Marker = 1;
            return rtpPackets;
        }

        private static RTPPacket CreateRTPPacket(MediaPacket mediaPacket, uint selfSSRC, ushort sequenceNumber, byte[] payload)
        {
            var rtpPacket = new RTPPacket();
            rtpPacket.SetPayload(payload, payload.Length);
            rtpPacket.PayloadType = mediaPacket.PayloadType;
            rtpPacket.SequenceNumber = sequenceNumber;
            rtpPacket.Timestamp = mediaPacket.TimeStamp;
            rtpPacket.SSRCIdentifier = selfSSRC;
            return rtpPacket;
        }

        /// <summary>
        /// The NAL units between the start codes; bytes before the first start code are dropped.
        /// </summary>
        private static List<byte[]> Split(byte[] data)
        {
            var result = new List<byte[]>();
            int begin = -1;
            int i = 0;
            while (i + 2 < data.Length)
            {
                if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 1)
                {
                    if (begin >= 0)
                        AddUnit(result, data, begin, i);
                    i += 3;
                    begin = i;
                    continue;
                }
                i++;
            }

            if (begin < 0)
            {
                if (data.Length > 0)
                    result.Add(data);
                return result;
            }
            AddUnit(result, data, begin, data.Length);
            return result;
        }

        /// <summary>
        /// A zero before the next start code belongs to a four-byte start code, not to the unit.
        /// </summary>
        private static void AddUnit(List<byte[]> result, byte[] data, int begin, int end)
        {
            while (end > begin && data[end - 1] == 0)
                end--;
            if (end <= begin)
                return;
            var unit = new byte[end - begin];
            Array.Copy(data, begin, unit, 0, unit.Length);
            result.Add(unit);
        }
    }
}
