/*
 * Builds and reads RTCP sender reports (packet type 200). A report holds a header word, the sender
 * SSRC, a 64-bit NTP time from the local clock, the RTP timestamp, packet and octet counts, and an
 * optional report block about the remote source. GetDataByte stamps the current time on each call,
 * recomputes DLSR_1 from LSRReceived, and writes the words in order. Parse reads the same word
 * positions back with Row. GetLSRTimeStamp gives the compact time that RTCPManager keeps from a
 * received report and sends back as LSR_1 in its next report.
 */
namespace Ozeki.VoIP
{
    using System;

    /// <summary>
    /// RFC3550, RTP, ~pag26
    /// Sender report
    /// </summary>
    internal class RTCPPacketSR : RTCPPacket
    {
        /// <summary>
        /// NTP epoch: subtracting it from the current time gives the seconds since 1900 that NTP1
        /// holds.
        /// </summary>
        private readonly DateTime startOfCentury = new DateTime(1900, 1, 1, 0, 0, 0);
        /// <summary>
        /// Whole NTP seconds; NTP2 holds the fraction of a second in units of 1/2^32. Both are set
        /// by GetDataByte or Parse.
        /// </summary>
        private uint NTP1;
        private uint NTP2;
        private DateTime now;
        public uint RTP;
        public uint SPC;
        public uint SOC;
        /// <summary>
        /// Local time at which the sender report that LSR_1 names was received.
        /// </summary>
        public DateTime LSRReceived;

        /// <summary>
        /// Sender report constructor.
        /// </summary>
        public RTCPPacketSR(uint selfSSRCS)
        {
            V = 2;
            PT = 200; // Sender report
            SSRCS = selfSSRCS;
        }

        /// <summary>
        /// Middle 32 bits of the 64-bit NTP time: the low 16 bits of the seconds and the high 16
        /// bits of the fraction. For example, NTP1 0x12345678 and NTP2 0x9ABCDEF0 give 0x56789ABC.
        /// </summary>
        public uint GetLSRTimeStamp => ((NTP1 << 16) | (NTP2 >> 16));

        /// <summary>
        /// Convert the source and report information to byte array. 
        /// </summary>
        /// <returns></returns>
        public override byte[] GetDataByte()
        {
            // With RC 0 this is 7 words, 28 bytes, so the report block below is written only when RC is not 0.
            LENGHT = 7 + (6 * RC);

            // The clock is read once, so the seconds, the fraction and DLSR_1 all come from the
            // same instant.
            now = DateTime.Now;
            // Seconds since 1900 in local time; the result replaces any value already held,
            // it is assigned.
            NTP1 = Convert.ToUInt32((now - startOfCentury).TotalSeconds);
            // Only the milliseconds within the current second are kept, scaled to a 32-bit
            // fraction: 250 ms gives 250 * 2^32 / 1000 = 0x40000000.
            var ms = ((ulong)(now - startOfCentury).TotalMilliseconds % 1000) * 0x100000000 / 1000;
            NTP2 = (uint)ms;

            // Delay since that report was received here, in units of 1/65536 seconds; 0 while no
            // report has been received.
            DLSR_1 = LSR_1 == 0 ? 0 : (uint)((now - LSRReceived).TotalMilliseconds * 65536 / 1000);


            int index = 0;
            byte[] data = new byte[LENGHT * 4];

            // Packs V (2 bits), P (1), RC (5), PT (8) and the word count minus one (16). With V=2,
            // P=0, RC=1, PT=200 and LENGHT 13, the word is 0x81C8000C.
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

            // Each field is copied at index, which then moves past it, so the order of these
            // copies is the order on the wire.
            var packetData = ConvertBytes(packet);
            Array.Copy(packetData, 0, data, index, packetData.Length);
            index += packetData.Length;
            var ssrcsData = ConvertBytes(SSRCS);
            Array.Copy(ssrcsData, 0, data, index, ssrcsData.Length);
            index += ssrcsData.Length;
            var ntpData1 = ConvertBytes(NTP1);
            Array.Copy(ntpData1, 0, data, index, ntpData1.Length);
            index += ntpData1.Length;
            var ntpdata2 = ConvertBytes(NTP2);
            Array.Copy(ntpdata2, 0, data, index, ntpdata2.Length);
            index += ntpdata2.Length;
            var timeData = ConvertBytes(RTP);
            Array.Copy(timeData, 0, data, index, timeData.Length);
            index += timeData.Length;
            var spcData = ConvertBytes(SPC);
            Array.Copy(spcData, 0, data, index, spcData.Length);
            index += spcData.Length;
            var socData = ConvertBytes(SOC);
            Array.Copy(socData, 0, data, index, socData.Length);
            index += socData.Length;
            // With no report block, the seven sender words fill the whole buffer.
            if (RC == 0) return data;
            var ssrcData1 = ConvertBytes(SSRC_1);
            Array.Copy(ssrcData1, 0, data, index, ssrcData1.Length);
            index += ssrcData1.Length;

            // Fraction lost goes in the top byte and the cumulative loss count below it.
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
        /// Parse SR binary data. 
        /// </summary>
        public static RTCPPacketSR Parse(byte[] data)
        {
            // The SSRC of 0 is only a placeholder; it is replaced by the value read from the data.
            var p = new RTCPPacketSR(0);
            uint packet = Row(data, 0);
            p.V = ((packet >> 30) & 0x03);
            p.P = ((packet >> 28) & 0x01);
            p.RC = ((packet >> 24) & 0x1F);
            p.PT = ((packet >> 16) & 0xFF);
            // Holds the length field as read, one less than the word count, while GetDataByte sets
            // LENGHT to the full count.
            p.LENGHT = ((packet) & 0xFFFF);

            p.SSRCS = Row(data, 1);
            p.NTP1 = Row(data, 2);
            p.NTP2 = Row(data, 3);
            p.RTP = Row(data, 4);
            p.SPC = Row(data, 5);
            p.SOC = Row(data, 6);

            // The report block is read from words 7 to 12, whatever RC says.
            p.SSRC_1 = Row(data, 7);
            uint temp = Row(data, 8);
            p.FL_1 = (((temp >> 24) & 0xFF));
            p.TPL_1 = (((temp) & 0xFFFFF));

            p.EHSNR_1 = Row(data, 9);
            p.Jitter_1 = Row(data, 10);
            p.LSR_1 = Row(data, 11);
            p.DLSR_1 = Row(data, 12);
            return p;
        }
    }
}
