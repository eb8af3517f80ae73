namespace Ozeki.VoIP
{
    using System;

    /// <summary>
    /// RFC 3550 / RTP / ~ page 25
    /// Source Description packet
    /// </summary>
    internal class RTCPPacketSDES : RTCPPacket
    {
        /// <summary>
        /// Source description packet constructor.
        /// </summary>
        public RTCPPacketSDES(uint selfSSRCS)
        {
            V = 2;
            P = 0;
            PT = 202; // Source description
            SSRCS = selfSSRCS;
        }

        /// <summary>
        /// Serialize object once we send a packet. 
        /// </summary>
        /// <returns></returns>
        public override byte[] GetDataByte()
        {
            int index = 0;
            /* Size, in 32bit multiple - 1 */
            LENGHT = 3;

            byte[] data = new byte[LENGHT * 4];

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
            var ssrcData = ConvertBytes(SSRCS);
            Array.Copy(ssrcData, 0, data, index, ssrcData.Length);
            index += ssrcData.Length;

            byte[] sdesInformation = { 0x01, 0, 0, 0 };
            Array.Copy(sdesInformation, 0, data, index, sdesInformation.Length);

            return data;
        }

        /// <summary>
        /// Convert byte to a SDES object and return it. 
        /// </summary>
        public static RTCPPacketSDES Parse(byte[] data)
        {
            // No fields are read; the result always carries SSRC 0.
            return new RTCPPacketSDES(0);
        }
    }
}
