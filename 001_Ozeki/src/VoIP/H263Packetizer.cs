/*
 * Turns one H.263 media buffer into RTP packets. The buffer is cut wherever SearchPattern matches,
 * and each piece goes out whole or in chunks, each one prefixed with a 4-byte payload header.
 * Packets carry the media packet's timestamp and consecutive sequence numbers starting one above
 * the given value, and only the last one has the marker bit the depacketizer waits for.
 */
using Ozeki.Media;
using System;
using System.Collections.Generic;
using System.Linq;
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
    class H263Packetizer
    {
        /// <summary>
        /// Chunk size for large frames: 1396 data bytes plus the 4-byte header make each fragment
        /// 1400 bytes.
        /// </summary>
        private static readonly int bufferSize = 1400 - H263Packet.H263_HEADER_SIZE;   
        /// <summary>
        /// Set to 0b011 at the start of every CreateRTPPackets call and written into the top three
        /// bits of each header's second byte.
        /// </summary>
        private byte src;

        public virtual List<RTPPacket> CreateRTPPackets(MediaPacket mediaPacket, uint selfSSRC, uint timestamp, ushort sequenceNumber)
        {
            List<RTPPacket> rtpPackets = new List<RTPPacket>();
            if (mediaPacket.Payload.Length == 0)
            {
                return rtpPackets;
            }

            src = 0b011;
            List<byte[]> h263Frames = Split(mediaPacket.Payload);
            uint ts = mediaPacket.TimeStamp; 

            foreach (var item in h263Frames)
            {
                // If item is small enough, it is packeted in one single RTP packet.
                if (item.Length < 1400)
                {
                    byte[] payload = new byte[item.Length + H263Packet.H263_HEADER_SIZE];
                    // Only the second header byte is non-zero: (0b011 << 5) | 0b10000 is 0x70,
                    // while bytes 0, 2 and 3 stay 0.
                    payload[1] = (byte)((src << 5) | 0b10000);
                    Array.Copy(item, 0, payload, H263Packet.H263_HEADER_SIZE, item.Length);
                    rtpPackets.Add(CreateRTPPacket(mediaPacket.PayloadType, ++sequenceNumber, ts, selfSSRC, payload, 0));
                }
                else
                {
                    // If item is too big, it is broken into several RTP packets.
                    using (MemoryStream stream = new MemoryStream(item))
                    {
                        byte[] buffer = new byte[bufferSize];
                        int read = 0;

                        // Example: a 3000-byte frame is read as 1396, 1396 and 208 bytes, giving
                        // three packets of 1400, 1400 and 212 bytes.
                        while ((read = stream.Read(buffer, 0, bufferSize)) > 0)
                        {
                            byte[] payload = new byte[read + H263Packet.H263_HEADER_SIZE];
                            payload[1] = (byte)((src << 5) | 0b10000);
                            Array.Copy(buffer, 0, payload, H263Packet.H263_HEADER_SIZE, read);
                            rtpPackets.Add(CreateRTPPacket(mediaPacket.PayloadType, ++sequenceNumber, ts, selfSSRC, payload, 0));
                        }
                    }
                }
            }

            if (rtpPackets.Count > 0)
            {
                // Marks only the final packet, so the receiving side can tell the frame is
                // complete.
                rtpPackets[rtpPackets.Count - 1].Marker = 1;
            }

            return rtpPackets;
        }

        /// <summary>
        /// Cuts the buffer into pieces that each begin at a match and run up to the next match or
        /// the buffer's end; bytes ahead of the first match are put in no piece.
        /// </summary>
        protected static List<byte[]> Split(byte[] array)
        {
            List<byte[]> h263Frames;
            List<long> h263Starts = SearchPattern(array);

            if (h263Starts.Count == 0)
            {
                h263Frames = new List<byte[]>(1);
                h263Frames.Add(array);
                return h263Frames;
            }

            h263Frames = new List<byte[]>(h263Starts.Count);

            for (int i = 0; i < h263Starts.Count; i++)
            {
                long fromPos = h263Starts[i];
                long toPos = 0;

                if (i == h263Starts.Count - 1)
                {
                    // toPos holds a length, not an end position: for matches at 0 and 500 in a
                    // 1200-byte buffer, the pieces are 500 and 700 bytes long.
                    toPos = array.Length - fromPos;
                }
                else
                {
                    toPos = h263Starts[i + 1] - fromPos;
                }

                byte[] b = new byte[toPos];
                Array.Copy(array, fromPos, b, 0, toPos);
                h263Frames.Add(b);
            }

            return h263Frames;
        }

        protected static List<long> SearchPattern(byte[] data)
        {
            List<long> startPos = new List<long>();
            // A match is 00 00 followed by a byte with its top bit set. Stopping two short of the
            // end keeps data[i + 2] in range, and buffers under 3 bytes have no matches and go out
            // as one piece.
            for (int i = 0; i < data.Length - 2; i++)
            {
                if (data[i] == 0x00 && data[i + 1] == 0x00 && (data[i + 2] & 128) == 128)
                {
                    startPos.Add(i);
                }
            }

            return startPos;
        }

        protected RTPPacket CreateRTPPacket(int payloadType, ushort seqenceNumber, uint timestamp, uint ssrcIdentifier, byte[] payload, uint marker)
        {
            RTPPacket rtpPacket = new RTPPacket
            {
                PayloadType = payloadType,
                SequenceNumber = seqenceNumber,
                Timestamp = timestamp,
                SSRCIdentifier = ssrcIdentifier,
            };

            rtpPacket.SetPayload(payload, payload.Length);
            rtpPacket.Marker = marker;
            return rtpPacket;
        }
    }
}
