/*
 * Holds one H.263 RTP payload with its 4-byte payload header stripped, plus any later payloads of
 * the same frame attached through Add. The depacketizer builds one instance per received packet
 * and chains the followers onto the first. Once the frame ends it reads CompletedPacket, which
 * joins the stored payloads in arrival order and caches the bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ozeki.VoIP
{
    // https://tools.ietf.org/html/rfc4629
    //
    //   0                   1                   2                   3 
    //    0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1 
    //   +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+ 
    //   |   RR    |P|V|   PLEN    |PEBIT|
    //   +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
    //   |      PSC      |PTYPE|PQUANT |   CPM   |    PSBI     |   TRB   |             DBQ       |REF|SRC|
    //   +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
    //
    public class H263Packet
    {
        /// <summary>
        /// Bytes stripped from each received payload; the packetizer reserves the same count in
        /// front of every payload it sends.
        /// </summary>
        public static readonly int H263_HEADER_SIZE        = 4;

        public H263Packet(uint timestamp, byte[] data)
        {
            this.Timestamp = timestamp;

            fragmentedUnits = new List<H263Packet>();
            ParseData(data);
        }

        public int F { get; private set; }
        public int P { get; private set; }
        public int SBit { get; private set; }
        public int EBit { get; private set; }
        public int SRC { get; private set; }
        public int I { get; private set; }
        public int U { get; private set; }
        public int S { get; private set; }
        public int A { get; private set; }
        public int R { get; private set; }
        public int DBQ { get; private set; }
        public int TRB { get; private set; }
        public int TR { get; private set; }

        public uint Timestamp { get; private set; }
        public byte[] Payload { get; private set; }
        /// <summary>
        /// The result is cached on first read, so fragments added with Add after that point do not
        /// appear in it.
        /// </summary>
        public byte[] CompletedPacket
        {
            get
            {
                if (completedPacket != null)
                {
                    return completedPacket;
                }
                // Length of final RTP packet is the length of all fragmented packets of a Fragmentation Unit put together.
                using (MemoryStream s = new MemoryStream())
                {
                    s.Write(Payload, 0, Payload.Length);

                    // Save each payload taken from the RTP packets recieved.
                    foreach (H263Packet item in this.fragmentedUnits)
                    {
                        s.Write(item.Payload, 0, item.Payload.Length);
                    }

                    // Save the H263Packet from beginning.
                    completedPacket = s.ToArray();

                    return completedPacket; 
                }
            }
        }

        /// <summary>
        /// Example: a 10-byte input whose first byte is 0x2D gives SBit 5, EBit 5 and a 6-byte
        /// Payload copied from index 4.
        /// </summary>
        private void ParseData(byte[] data)
        {
            // A header-only input carries no H.263 data.
            if (data.Length == H263_HEADER_SIZE)
            {
                Payload = new byte[0];
                return;
            }

            byte flag = data[0];
            SBit = (flag & 56) >> 3;
            EBit = (flag & 7);

            int payloadSize = data.Length - H263_HEADER_SIZE;
            // Inputs of 1 to 3 bytes still have their flag byte read, but they end with an empty
            // Payload instead of a negative-size array.
            if (payloadSize < 0)
            {
                Payload = new byte[0];
                return;
            }
            Payload = new byte[payloadSize];

            // H263 payload without the header of the RTP packet's payload.
            Array.Copy(data, H263_HEADER_SIZE, Payload, 0, data.Length - H263_HEADER_SIZE);
        }

        public void Add(H263Packet h263Packet)
        {
            fragmentedUnits.Add(h263Packet);
        }

        /// <summary>
        /// Later packets of the same frame, in the order Add received them; the first packet's own
        /// Payload is not in this list.
        /// </summary>
        private List<H263Packet> fragmentedUnits;
        private byte[] completedPacket;
    }
}
