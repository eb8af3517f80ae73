/*
 * Writes unsigned 16-, 32- and 64-bit integers into new byte arrays, and reads them back from a
 * buffer at a given offset, both with the high byte first.
 */
using System;

namespace Ozeki.Network
{
    /// <summary>
    /// Network byte order (most significant byte first) conversions.
    /// </summary>
    internal static class Bigendian
    {
        public static byte[] GetBigendianBytes(UInt16 value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        public static byte[] GetBigendianBytes(UInt32 value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        public static byte[] GetBigendianBytes(UInt64 value)
        {
            var bytes = new byte[8];
            // Fills the array from the last index back, taking the low byte each round. For
            // example, 0x0102 gives 00 00 00 00 00 00 01 02.
            for (int i = 7; i >= 0; i--)
            {
                bytes[i] = (byte)value;
                value >>= 8;
            }
            return bytes;
        }

        /// <summary>
        /// Offset plus the value's size must lie within data, or indexing throws. For example,
        /// bytes 01 02 read as 0x0102, which is 258.
        /// </summary>
        public static UInt16 BigendianToUInt16(byte[] data, int offset)
        {
            return (UInt16)((data[offset] << 8) | data[offset + 1]);
        }

        public static UInt32 BigendianToUInt32(byte[] data, int offset)
        {
            return ((UInt32)data[offset] << 24) | ((UInt32)data[offset + 1] << 16) | ((UInt32)data[offset + 2] << 8) | data[offset + 3];
        }

        public static UInt64 BigendianToUInt64(byte[] data, int offset)
        {
            // The first four bytes form the high half and the next four the low half.
            return ((UInt64)BigendianToUInt32(data, offset) << 32) | BigendianToUInt32(data, offset + 4);
        }
    }
}
