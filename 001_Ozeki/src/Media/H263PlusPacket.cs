using System;
using System.Collections.Generic;
using System.IO;

namespace Ozeki.Media
{
    // https://tools.ietf.org/html/rfc4629
    //
    //    0                   1
    //    0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5
    //   +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
    //   |   RR    |P|V|   PLEN    |PEBIT|
    //   +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
    //
    /// <summary>
    /// The payload of one H.263+ (RFC 4629) RTP packet, and the frame it belongs to once the
    /// following packets of the frame are added.
    /// </summary>
    public class H263PlusPacket
    {
        public const int HEADER_SIZE = 2;

        private readonly List<H263PlusPacket> fragments = new List<H263PlusPacket>();

        /// <summary>
        /// The header, the VRC byte (V) and the extra picture header (PLEN bytes) are stripped.
        /// With P set the two zero bytes of the start code, which the header replaced, are put
        /// back.
        /// </summary>
        public H263PlusPacket(uint timestamp, byte[] data)
        {
            Timestamp = timestamp;
            Payload = new byte[0];
            if (data.Length < HEADER_SIZE)
                return;

            bool p = (data[0] & 0x04) != 0;
            bool v = (data[0] & 0x02) != 0;
            int plen = ((data[0] & 0x01) << 5) | (data[1] >> 3);
            int start = HEADER_SIZE + (v ? 1 : 0) + plen;
            if (start > data.Length)
                return;

            int prefix = p ? 2 : 0;
            Payload = new byte[prefix + data.Length - start];
            Array.Copy(data, start, Payload, prefix, data.Length - start);
        }

        public uint Timestamp { get; private set; }

        public byte[] Payload { get; private set; }

        /// <summary>
        /// This packet's payload followed by the payloads of the added packets.
        /// </summary>
        public byte[] CompletedPacket
        {
            get
            {
                using (MemoryStream s = new MemoryStream())
                {
                    s.Write(Payload, 0, Payload.Length);
                    foreach (H263PlusPacket item in fragments)
                        s.Write(item.Payload, 0, item.Payload.Length);
                    return s.ToArray();
                }
            }
        }

        public void Add(H263PlusPacket packet)
        {
            fragments.Add(packet);
        }
    }
}
