using System;
using System.Text;

namespace Ozeki.Network
{
    /// <summary>
    /// A read position in a DNS message. Each read moves the position past what it read.
    /// </summary>
    class OzDNSDataPointer
    {
        private readonly byte[] _message;
        private int _position;

        internal OzDNSDataPointer(byte[] message, int position)
        {
            _message = message;
            _position = position;
        }

        internal byte ReadByte()
        {
            if (_position >= _message.Length)
                throw new OzInvalidDNSResponseException("The DNS message ended too early.", null);
            return _message[_position++];
        }

        internal ushort ReadShort()
        {
            return (ushort)((ReadByte() << 8) | ReadByte());
        }

        internal int ReadInt()
        {
            return (ReadShort() << 16) | ReadShort();
        }

        /// <summary>
        /// Reads a domain name of length-prefixed labels, following compression pointers (RFC 1035
        /// 4.1.4), for example "www.example.com". The position ends after the name's own bytes.
        /// </summary>
        internal string ReadDomain()
        {
            var domain = new StringBuilder();
            int length = ReadByte();
            int jumps = 0;
            int? returnPosition = null;
            while (length != 0)
            {
                if ((length & 0xC0) == 0xC0)
                {
                    // A pointer: the name goes on at the offset given by the low 14 bits.
                    int offset = ((length & 0x3F) << 8) | ReadByte();
                    if (returnPosition == null)
                        returnPosition = _position;
                    if (++jumps > 64)
                        throw new OzInvalidDNSResponseException("The DNS name has a pointer loop.", null);
                    _position = offset;
                }
                else
                {
                    if (domain.Length > 0)
                        domain.Append('.');
                    for (int i = 0; i < length; i++)
                        domain.Append((char)ReadByte());
                }
                length = ReadByte();
            }
            if (returnPosition != null)
                _position = returnPosition.Value;
            return domain.ToString();
        }
    }
}
