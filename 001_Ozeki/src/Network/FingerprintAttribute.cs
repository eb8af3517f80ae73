/*
 * Computes the FINGERPRINT value: a CRC-32 over all of the given bytes, computed by Crc32, then
 * XORed with the constant _XOR_WITH and stored as the attribute's 32-bit value.
 */
using System;
using Ozeki.Common;

namespace Ozeki.Network
{
    internal class FingerprintAttribute : UInt32Attribute
    {
        public const int _XOR_WITH = 0x5354554E;

        public FingerprintAttribute()
        {
            Type = AttributeType.FINGERPRINT;
        }

        internal void GenerateValue(byte[] bytes)
        {
            using (var crc = new Crc32())
            {
                crc.ComputeHash(bytes, 0, bytes.Length);
                Value = crc.CrcValue ^ _XOR_WITH;
            }
        }
    }
}
