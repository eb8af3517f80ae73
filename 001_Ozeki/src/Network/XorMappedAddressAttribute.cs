/*
 * Encodes address attributes whose port and address are XORed with the magic cookie and, for
 * non-IPv4 addresses, with the transaction ID as well. ParseValue first reads the masked fields
 * through the base layout, then re-encodes them to unmask, since XOR with the same key undoes
 * itself. SetTransactionId must be called before serializing or parsing a non-IPv4 address,
 * because that path reads _transactionId.
 */
namespace Ozeki.Network
{
    using System;
    using System.Linq;
    using Ozeki.Common;

    internal class XorMappedAddressAttribute : MappedAddressAttribute
    {
        private byte[] _transactionId;
        public XorMappedAddressAttribute()
        {
            Type = AttributeType.XOR_MAPPED_ADDRESS;
        }

        private byte[] XOR(byte[] bytes, byte[] xorMap)
        {
            var tempBytes = new byte[bytes.Length];
            Array.Copy(bytes, tempBytes, bytes.Length);
            for (int i = 0; i < bytes.Length; i++)
                tempBytes[i] = (byte)(tempBytes[i] ^ xorMap[i]);
            return tempBytes;
        }

        protected override byte[] GetValueBytes()
        {
            int addressLength = AddressFamily == Network.AddressFamily.IPv4 ? 4 : 16;
            var bytes = new byte[addressLength + 4];
            bytes[0] = 0x00;
            bytes[1] = (byte)AddressFamily;

            var magicCookieBytes = Bigendian.GetBigendianBytes((uint)StunMessage.MAGIC_COOKIE);
            // The port is XORed with the first two cookie bytes, since XOR walks only the port's
            // two bytes.
            Array.Copy(XOR(Bigendian.GetBigendianBytes(Port), magicCookieBytes), 0, bytes, 2, 2);

            if (AddressFamily == Network.AddressFamily.IPv4)
            {
                // A null address leaves the four address bytes zero.
                if (Address != null)
                    Array.Copy(XOR(Address.GetAddressBytes(), magicCookieBytes), 0, bytes, 4, addressLength);
            }
            else
            {
                if (_transactionId.Length != 16)
                {
                    // A 12-byte ID placed after the 4 cookie bytes makes the 16-byte key a 16-byte
                    // address needs.
                    Array.Resize(ref magicCookieBytes, 16);
                    Array.Copy(_transactionId, 0, magicCookieBytes, 4, _transactionId.Length);
                }
                else
                {
                    // A 16-byte ID is used as the whole key in place of the cookie.
                    magicCookieBytes = _transactionId;
                }
                Array.Copy(XOR(Address.GetAddressBytes(), magicCookieBytes), 0, bytes, 4, addressLength);
            }
            return bytes;
        }

        protected override void ParseValue(byte[] data, int offset)
        {
            base.ParseValue(data, offset);
            // XOR undoes itself: encoding the parsed values gives the plain port and address.
            byte[] plain = GetValueBytes();
            Port = Bigendian.BigendianToUInt16(plain, 2);
            Address = new System.Net.IPAddress(plain.Skip(4).ToArray());
        }

        internal override void UpdateValueLength()
        {
            int addressLength = AddressFamily == Network.AddressFamily.IPv4 ? 4 : 16;
            SetValueLength(4 + addressLength);
        }

        internal void SetTransactionId(byte[] transactionId)
        {
            _transactionId = transactionId;
        }
    }
}
