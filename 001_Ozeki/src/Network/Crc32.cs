/*
 * Computes the reflected CRC-32 with polynomial 0xEDB88320 through the HashAlgorithm pipeline.
 * HashCore folds each byte into _crc using a 256-entry table built once per process. HashFinal
 * inverts the register, stores it in CrcValue and returns the bytes Bigendian.GetBigendianBytes
 * makes of it.
 */
using System.Security.Cryptography;

namespace Ozeki.Network
{
    /// <summary>
    /// CRC-32 of ISO 3309 / ITU-T V.42 (the one of zlib and Ethernet), which the STUN FINGERPRINT
    /// attribute uses. After ComputeHash, CrcValue holds the result.
    /// </summary>
    internal sealed class Crc32 : HashAlgorithm
    {
        private static readonly uint[] _table = CreateTable();
        private uint _crc = 0xFFFFFFFF;

        public uint CrcValue { get; private set; }

        public Crc32()
        {
            HashSizeValue = 32;
        }

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        public override void Initialize()
        {
            _crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            // Each byte indexes the table with the register's low byte XOR the input, then shifts
            // the register down eight bits, doing at once what CreateTable's eight-step bit loop
            // does per bit.
            for (int i = ibStart; i < ibStart + cbSize; i++)
                _crc = _table[(_crc ^ array[i]) & 0xFF] ^ (_crc >> 8);
        }

        protected override byte[] HashFinal()
        {
            CrcValue = _crc ^ 0xFFFFFFFF;
            // Resetting here lets the same instance hash another message without an explicit
            // Initialize call.
            _crc = 0xFFFFFFFF;
            return Bigendian.GetBigendianBytes(CrcValue);
        }
    }
}
