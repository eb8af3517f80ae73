/*
 * Overrides the H.263 packetizer for H.263+. It splits the buffer at the same matches, but writes
 * its header in place over the start of a frame instead of always prepending one, and it reads
 * frames of 1400 bytes or more in 1398-byte chunks. Timestamps, sequence numbering and the final
 * marker work as in the base class.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Media;
using System.IO;

namespace Ozeki.VoIP
{
    //   0                   1                   2                   3 
    //    0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1 
    //   +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+ 
    //   |   RR    |P|V|   PLEN    |PEBIT|
    //   +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
    //   |      PSC      |PTYPE|PQUANT |   CPM   |    PSBI     |   TRB   |             DBQ       |REF|SRC|
    //   +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
    //
    internal class H263PlusPacketizer : H263Packetizer
    {
        public override List<RTPPacket> CreateRTPPackets(MediaPacket mediaPacket, uint selfSSRC, uint timestamp, ushort sequenceNumber)
        {
            List<RTPPacket> rtpPackets = new List<RTPPacket>();
            if (mediaPacket.Payload.Length == 0)
                return rtpPackets;

            List<byte[]> h263Frames = Split(mediaPacket.Payload);
            uint ts = mediaPacket.TimeStamp;

            foreach (var item in h263Frames)
            {
                if (item.Length < 1400)
                {
                    // Frames shorter than 3 bytes are dropped without a packet.
                    if (item.Length >= 3)
                    {
                        byte[] payload = new byte[item.Length];
                        // The payload keeps the frame's length: its first byte is set to 0b100,
                        // and frame bytes from HEADER_SIZE onward are copied to the same offsets.
                        payload[0] = 0b100;
                        Array.Copy(item, H263PlusPacket.HEADER_SIZE, payload, H263PlusPacket.HEADER_SIZE, item.Length - H263PlusPacket.HEADER_SIZE);
                        rtpPackets.Add(CreateRTPPacket(mediaPacket.PayloadType, ++sequenceNumber, ts, selfSSRC, payload, 0));
                    }
                }
                else
                {
                    using (MemoryStream stream = new MemoryStream(item))
                    {
                        // Example: a 3000-byte frame is read as 1398, 1398 and 204 bytes.
                        byte[] buffer = new byte[1398];
                        int read = 0;

                        while ((read = stream.Read(buffer, 0, 1398)) > 0)
                        {
                            // A chunk longer than 3 bytes that opens with two zero bytes, as the
                            // first chunk of a frame found by Split does, gets the in-place
                            // header; any other chunk gets HEADER_SIZE zero bytes prepended.
                            if (read > 3 && buffer[0] == 0x00 && buffer[1] == 0x00)
                            { 
                                byte[] payload = new byte[read];
                                payload[0] = 0b100;
                                Array.Copy(buffer, H263PlusPacket.HEADER_SIZE, payload, H263PlusPacket.HEADER_SIZE, read - H263PlusPacket.HEADER_SIZE);
                                rtpPackets.Add(CreateRTPPacket(mediaPacket.PayloadType, ++sequenceNumber, ts, selfSSRC, payload, 0));
                            }
                            else
                            {
                                byte[] payload = new byte[read + H263PlusPacket.HEADER_SIZE];
                                Array.Copy(buffer, 0, payload, H263PlusPacket.HEADER_SIZE, read);
                                rtpPackets.Add(CreateRTPPacket(mediaPacket.PayloadType, ++sequenceNumber, ts, selfSSRC, payload, 0));
                            }
                        }
                    }
                }
            }

            if (rtpPackets.Count > 0)
            {
                rtpPackets[rtpPackets.Count - 1].Marker = 1;
            }

            return rtpPackets;
        }
    }
}
