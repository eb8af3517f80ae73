/*
 * Stores a connection ID as a 32-bit unsigned integer, written and read big-endian in a fixed
 * 4-byte value.
 */
using System;
using Ozeki.Common;

namespace Ozeki.Network
{
    internal class ConnectionIdAttribute : STUN_Attribute
    {
        public ConnectionIdAttribute()
        {
            Type = AttributeType.CONNECTION_ID;
        }

        /// <summary>
        /// Set this before serializing; GetValueBytes writes it as four bytes, matching the length
        /// from UpdateValueLength.
        /// </summary>
        public UInt32 ID { get; set; }

        protected override byte[] GetValueBytes()
        {
            return Bigendian.GetBigendianBytes(ID);
        }

        protected override void ParseValue(byte[] data, int offset)
        {
            ID = Bigendian.BigendianToUInt32(data, offset); ;
        }

        internal override void UpdateValueLength()
        {
            SetValueLength(4);
        }
    }
}
