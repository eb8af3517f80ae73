/*
 * Holds the ICE-CONTROLLED 64-bit value, written and read as eight big-endian bytes with a fixed
 * length of 8. The value has no public accessor; ParseValue fills it from the wire and
 * GetValueBytes writes it back.
 */
namespace Ozeki.Network
{
    using System;
    using Ozeki.Common;

    internal class ICEControlledAttribute : STUN_Attribute
    {
        #region Fields
        private ulong _value;
        #endregion

        #region Constructors
        public ICEControlledAttribute()
        {
            Type = AttributeType.ICE_CONTROLLED;
        }
        #endregion

        #region Methods
        protected override byte[] GetValueBytes()
        {
            return Bigendian.GetBigendianBytes(_value);
        }

        protected override void ParseValue(byte[] data, int offset)
        {
            _value = Bigendian.BigendianToUInt64(data, offset);
        }

        internal override void UpdateValueLength()
        {
            SetValueLength(8);
        }
        #endregion
    }   
}
