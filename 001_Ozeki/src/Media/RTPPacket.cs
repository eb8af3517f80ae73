using System;
using Ozeki.Network;

namespace Ozeki.Media
{
    /// <summary>
    /// An RTP packet (RFC 3550 5.1): a 12-byte header, CSRC list and optional extension, then the
    /// payload. Bytes gives the packet as sent, with version 2 and no CSRC, extension or padding.
    /// </summary>
    public class RTPPacket : IPacket
    {
        private const int HeaderLength = 12;

        public int Version { get; set; }

        public uint Marker { get; set; }

        public int PayloadType { get; set; }

        public ushort SequenceNumber { get; set; }

        public uint Timestamp { get; set; }

        public uint SSRCIdentifier { get; set; }

        public byte[] Payload { get; private set; }

        public int PayloadLength { get; private set; }

        /// <summary>
        /// True if Decode got data that is not a valid RTP packet.
        /// </summary>
        public bool ErrorPacket { get; private set; }

        public RTPPacket()
        {
            Version = 2;
            Payload = new byte[0];
        }

        /// <summary>
        /// Takes the first length bytes of payload.
        /// </summary>
        public void SetPayload(byte[] payload, int length)
        {
            Payload = new byte[length];
            Buffer.BlockCopy(payload, 0, Payload, 0, length);
            PayloadLength = length;
        }

        public byte[] Bytes
        {
            get
            {
                var bytes = new byte[HeaderLength + PayloadLength];
                bytes[0] = (byte)(Version << 6);
                bytes[1] = (byte)(((Marker & 1) << 7) | (uint)(PayloadType & 0x7F));
                bytes[2] = (byte)(SequenceNumber >> 8);
                bytes[3] = (byte)SequenceNumber;
                bytes[4] = (byte)(Timestamp >> 24);
                bytes[5] = (byte)(Timestamp >> 16);
                bytes[6] = (byte)(Timestamp >> 8);
                bytes[7] = (byte)Timestamp;
                bytes[8] = (byte)(SSRCIdentifier >> 24);
                bytes[9] = (byte)(SSRCIdentifier >> 16);
                bytes[10] = (byte)(SSRCIdentifier >> 8);
                bytes[11] = (byte)SSRCIdentifier;
                Buffer.BlockCopy(Payload, 0, bytes, HeaderLength, PayloadLength);
                return bytes;
            }
        }

        /// <summary>
        /// Reads a received packet; CSRCs and the header extension are skipped and padding is
        /// removed from the payload. Data that does not fit gives a packet with ErrorPacket set.
        /// </summary>
        public static RTPPacket Decode(byte[] data)
        {
            var packet = new RTPPacket();
            if (data == null || data.Length < HeaderLength)
            {
                packet.ErrorPacket = true;
                return packet;
            }
            packet.Version = data[0] >> 6;
            bool padding = (data[0] & 0x20) != 0;
            bool extension = (data[0] & 0x10) != 0;
            int csrcCount = data[0] & 0x0F;
            packet.Marker = (uint)(data[1] >> 7);
            packet.PayloadType = data[1] & 0x7F;
            packet.SequenceNumber = (ushort)((data[2] << 8) | data[3]);
            packet.Timestamp = ((uint)data[4] << 24) | ((uint)data[5] << 16) | ((uint)data[6] << 8) | data[7];
            packet.SSRCIdentifier = ((uint)data[8] << 24) | ((uint)data[9] << 16) | ((uint)data[10] << 8) | data[11];

            int offset = HeaderLength + 4 * csrcCount;
            if (extension)
            {
                if (data.Length < offset + 4)
                {
                    packet.ErrorPacket = true;
                    return packet;
                }
                offset += 4 + 4 * ((data[offset + 2] << 8) | data[offset + 3]);
            }
            int end = data.Length;
            if (padding && end > offset)
                end -= data[end - 1];
            if (packet.Version != 2 || offset > end)
            {
                packet.ErrorPacket = true;
                return packet;
            }
            var payload = new byte[end - offset];
            Buffer.BlockCopy(data, offset, payload, 0, payload.Length);
            packet.SetPayload(payload, payload.Length);
            return packet;
        }
    }
}
