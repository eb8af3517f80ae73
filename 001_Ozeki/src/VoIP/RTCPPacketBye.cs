namespace Ozeki.VoIP
{
    using System;
    using Common;

    /// <summary>
    /// RFC 3550 / RTP / ~ page 26
    /// The BYE packet indicates that one or more sources are no longer active.
    /// </summary>
    internal class RTCPPacketBye : RTCPPacket
    {
        /// <summary>
        /// Bye packet constructor.
        /// </summary>
        /// <param name="selfSSRCS">SSRC value of the current source. </param>
        public RTCPPacketBye(uint selfSSRCS)
        {
            V = 2;
            PT = 203; // Goodbye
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
            LENGHT = 2;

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
            // The header length field holds the word count minus one.
            packet |= LENGHT - 1;

            // The first word of the V + P + RC | PT + LENGHT packet.
            Array.Copy(ConvertBytes(packet), 0, data, index, 4);
            index += 4;

            // The second word is the SSRC.
            Array.Copy(ConvertBytes(SSRCS), 0, data, index, 4);
            return data;
        }

        /// <summary>
        /// Convert binary data to BYE packet. 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static RTCPPacketBye Parse(byte[] data)
        {
            // No fields are read; the result always carries SSRC 0.
            return new RTCPPacketBye(0);
        }
    }
}
