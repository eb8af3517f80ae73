using System;
using System.Collections.Generic;
using System.IO;

namespace Ozeki.Media
{
    /// <summary>
    /// The payload of one H.264 RTP packet (RFC 6184): a single NAL unit, an aggregation
    /// (STAP-A/B, MTAP16/24) or a fragment (FU-A/B). The fragments of a NAL unit are added to the
    /// packet that holds its first fragment; CompletedPacket gives the NAL unit behind an Annex B
    /// start code.
    /// </summary>
    public class H264Packet
    {
        private static readonly byte[] StartCode = { 0, 0, 0, 1 };

        private readonly MemoryStream nalUnit = new MemoryStream();
        private bool started;

        public H264Packet(uint timeStamp, byte[] payload)
        {
            TimeStamp = timeStamp;
            if (payload.Length == 0)
                return;

            int type = payload[0] & 0x1F;
            if (type >= 1 && type <= 23)
            {
                nalUnit.Write(payload, 0, payload.Length);
                started = true;
                IsCompleted = true;
            }
            else if (type >= 24 && type <= 27)
            {
                ReadAggregation(type, payload);
                IsCompleted = true;
            }
            else if (type == 28 || type == 29)
            {
                ReadFragment(type, payload);
            }
        }

        public uint TimeStamp { get; private set; }

        /// <summary>
        /// True once the whole NAL unit or aggregation is here.
        /// </summary>
        public bool IsCompleted { get; private set; }

        /// <summary>
        /// The NAL units of an aggregation packet, each with its own timestamp; null for other
        /// packets.
        /// </summary>
        public List<H264Packet> AggregatedNalUnites { get; private set; }

        public byte[] CompletedPacket
        {
            get
            {
                var result = new byte[StartCode.Length + nalUnit.Length];
                StartCode.CopyTo(result, 0);
                nalUnit.ToArray().CopyTo(result, StartCode.Length);
                return result;
            }
        }

        /// <summary>
        /// Appends the next fragment of the NAL unit; the fragment with the E bit completes it.
        /// Fragments after a lost start are dropped.
        /// </summary>
        public void Add(H264Packet packet)
        {
            if (!started || IsCompleted || packet.fragment == null)
                return;
            nalUnit.Write(packet.fragment, 0, packet.fragment.Length);
            IsCompleted = packet.fragmentEnd;
        }

        private byte[] fragment;
        private bool fragmentEnd;

        private void ReadFragment(int type, byte[] payload)
        {
            if (payload.Length < 2)
                return;
            byte header = payload[1];
            bool start = (header & 0x80) != 0;
            // FU-B carries the decoding order number after the FU header.
            int offset = type == 29 ? 4 : 2;
            if (offset > payload.Length)
                return;
            fragment = new byte[payload.Length - offset];
            Array.Copy(payload, offset, fragment, 0, fragment.Length);
            fragmentEnd = (header & 0x40) != 0;
            if (start)
            {
                // The NAL header is F and NRI of the FU indicator with the type of the FU header.
                nalUnit.WriteByte((byte)((payload[0] & 0xE0) | (header & 0x1F)));
                nalUnit.Write(fragment, 0, fragment.Length);
                started = true;
                IsCompleted = fragmentEnd;
            }
        }

        /// <summary>
        /// STAP-A: 16-bit size and NAL unit, repeated. STAP-B and the MTAPs start with a 16-bit
        /// decoding order number; in an MTAP each unit also has a DON difference byte and a
        /// 16- or 24-bit timestamp offset.
        /// </summary>
        private void ReadAggregation(int type, byte[] payload)
        {
            AggregatedNalUnites = new List<H264Packet>();
            int offsetSize = type == 26 ? 2 : type == 27 ? 3 : 0;
            int index = type == 24 ? 1 : 3;
            while (index + 2 <= payload.Length)
            {
                int size = (payload[index] << 8) | payload[index + 1];
                index += 2;
                uint timeStamp = TimeStamp;
                if (offsetSize > 0)
                {
                    if (index + 1 + offsetSize > payload.Length)
                        break;
                    uint offset = 0;
                    for (int i = 0; i < offsetSize; i++)
                        offset = (offset << 8) | payload[index + 1 + i];
                    timeStamp += offset;
                    index += 1 + offsetSize;
                }
                if (size <= 0 || index + size > payload.Length)
                    break;
                var unit = new byte[size];
                Array.Copy(payload, index, unit, 0, size);
                AggregatedNalUnites.Add(new H264Packet(timeStamp, unit));
                index += size;
            }
        }
    }
}
