/*
 * Builds and reads an RTCP receiver report, payload type 201, that carries a single report block.
 * GetDataByte packs version, padding, report count, type and length into the first 32-bit word,
 * then writes the sender SSRC and the block fields one word at a time through ConvertBytes. Parse
 * does the reverse, reading words with Row at fixed positions 0 to 7. RTCPManager builds one of
 * these for its receiver report, and RTCPCompoundPacket.GetPackets calls Parse for type 201.
 */
namespace Ozeki.VoIP
{
    using System;

    /// <summary>
    /// RFC3550, RTP, ~pag27
    /// Receiver report, indicates that the source is not sending RTP data.
    /// </summary>
    internal class RTCPPacketRR : RTCPPacket
    {
        /// <summary>
        /// Receiver report constructor.
        /// </summary>
        public RTCPPacketRR(uint selfSSRCS)
        {
            V = 2;
            PT = 201; // Receiver report
            SSRCS = selfSSRCS;
        }

        /// <summary>
        /// Convert the source and report information to byte array. 
        /// </summary>
        /// <returns></returns>
        public override byte[] GetDataByte()
        {
            // Byte offset of the next write, advanced by the length of each converted chunk.
            int index = 0;

            /* Size, in 32bit multiple - 1 */
            LENGHT = 7 + ((5 * RC) == 0 ? 1 : RC);

            // Each RTCP word is 4 bytes. With RC 0, LENGHT is 7 + 1 = 8, giving 32 bytes, which
            // the eight words below fill exactly. With RC 2, LENGHT is 7 + 2 = 9.
            byte[] data = new byte[LENGHT * 4];

            // Shifting leaves V in bits 30-31, P in bit 29, RC in bits 24-28, PT in bits 16-23 and
            // the length in bits 0-15. For example, V 2, RC 0, PT 201 and LENGHT 8 give
            // 0x80C90007, because the length field holds the word count minus one.
            uint packet = 0;
            packet |= V;
            packet <<= 1;
            packet |= P;
            packet <<= 5;
            packet |= RC;
            packet <<= 8;
            packet |= PT;
            packet <<= 16;
            packet |= LENGHT - 1;

            var packetData = ConvertBytes(packet);
            Array.Copy(packetData, 0, data, index, packetData.Length);
            index += packetData.Length;
            var ssrcsData = ConvertBytes(SSRCS);
            Array.Copy(ssrcsData, 0, data, index, ssrcsData.Length);
            index += ssrcsData.Length;
            var ssrc1Data = ConvertBytes(SSRC_1);
            Array.Copy(ssrc1Data, 0, data, index, ssrc1Data.Length);
            index += ssrc1Data.Length;

            // Fraction lost goes in the high byte and the cumulative lost count in the low 24 bits
            // of one word.
            uint p = 0;
            p |= FL_1;
            p <<= 24;
            p |= TPL_1;
            var tempData = ConvertBytes(p);
            Array.Copy(tempData, 0, data, index, tempData.Length);
            index += tempData.Length;

            var ehsnrData = ConvertBytes(EHSNR_1);
            Array.Copy(ehsnrData, 0, data, index, ehsnrData.Length);
            index += ehsnrData.Length;
            var jitterData = ConvertBytes(Jitter_1);
            Array.Copy(jitterData, 0, data, index, jitterData.Length);
            index += jitterData.Length;
            var lsrData = ConvertBytes(LSR_1);
            Array.Copy(lsrData, 0, data, index, lsrData.Length);
            index += lsrData.Length;
            var dlsrData = ConvertBytes(DLSR_1);
            Array.Copy(dlsrData, 0, data, index, dlsrData.Length);

            return data;
        }

        /// <summary>
        /// Parse RR binary data. 
        /// </summary>
        public static RTCPPacketRR Parse(byte[] data)
        {
            // The constructor's V and PT are overwritten below by the values read from the header
            // word.
            var p = new RTCPPacketRR(0);
            uint packet = Row(data, 0);
            p.V = ((packet >> 30) & 0x03);
            p.P = ((packet >> 28) & 0x01);
            p.RC = ((packet >> 24) & 0x1F);
            p.PT = ((packet >> 16) & 0xFF);
            // This holds the raw field, the word count minus one, whereas GetDataByte sets LENGHT
            // to the full word count.
            p.LENGHT = ((packet) & 0xFFFF);

            p.SSRCS = Row(data, 1);
            p.SSRC_1 = Row(data, 2);
            uint temp = Row(data, 3);
            p.FL_1 = (((temp >> 24) & 0xFF));
            p.TPL_1 = (((temp) & 0xFFFFF));

            p.EHSNR_1 = Row(data, 4); // Extended highest sequence number received.
            p.Jitter_1 = Row(data, 5);
            p.LSR_1 = Row(data, 6);
            p.DLSR_1 = Row(data, 7);
            return p;
        }
    }
}
