/*
 * Base for attributes whose value is one 32-bit unsigned integer, written and read in big-endian
 * byte order. The value length is always 4 bytes, whatever the value.
 */
using System;
using Ozeki.Common;

namespace Ozeki.Network 
{
    internal abstract class UInt32Attribute : STUN_Attribute
    {
        private uint _value;

        public UInt32 Value
        {
            get { return _value; }
            set { _value = value; }
        }

        protected override byte[] GetValueBytes()
        {
            return Bigendian.GetBigendianBytes(_value);
        }

        protected override void ParseValue(byte[] data, int offset)
        {
            _value = Bigendian.BigendianToUInt32(data, offset);
        }

        internal override void UpdateValueLength()
        {
            SetValueLength(4);
        }
    }
}
