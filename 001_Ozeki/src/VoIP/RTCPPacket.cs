namespace Ozeki.VoIP
{
    //    0                   1                   2                   3
    //    0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1
    //   +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
    //   |V=2|P|    RC   |      PT       |             length            |
    //   +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
    //   |                         SSRC of sender                        |
    //   +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
    //
    /// <summary>
    /// Base of the RTCP packets (RFC 3550 6.4): the common header, the sender's SSRC and the first
    /// report block, which the SR and RR packets write and read in 32-bit words.
    /// </summary>
    internal abstract class RTCPPacket
    {
        /// <summary>
        /// Version, padding, report count, packet type and length in 32-bit words, as written in
        /// the header (GetDataByte writes LENGHT - 1).
        /// </summary>
        public uint V;
        public uint P;
        public uint RC;
        public uint PT;
        public uint LENGHT;

        /// <summary>
        /// SSRC of the sender of this packet.
        /// </summary>
        public uint SSRCS;

        /// <summary>
        /// First report block: SSRC of the source, fraction lost, cumulative packets lost, extended
        /// highest sequence number received, interarrival jitter, last SR and delay since last SR.
        /// </summary>
        public uint SSRC_1;
        public uint FL_1;
        public uint TPL_1;
        public uint EHSNR_1;
        public uint Jitter_1;
        public uint LSR_1;
        public uint DLSR_1;

        public RTCPPacketType GetPachetType
        {
            get { return (RTCPPacketType)PT; }
        }

        public abstract byte[] GetDataByte();

        /// <summary>
        /// The 32-bit word at the given word index, read in network byte order.
        /// </summary>
        public static uint Row(byte[] data, int index)
        {
            int i = index * 4;
            return ((uint)data[i] << 24) | ((uint)data[i + 1] << 16) | ((uint)data[i + 2] << 8) | data[i + 3];
        }

        /// <summary>
        /// The value as four bytes in network byte order.
        /// </summary>
        protected static byte[] ConvertBytes(uint value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
