/*
 * Holds the ICE-CONTROLLING value as a 64-bit unsigned integer, written and read as eight
 * big-endian bytes. UpdateValueLength reports 8, matching what GetValueBytes returns. The value
 * has no public accessor; ParseValue fills it from the wire and GetValueBytes sends it back
 * unchanged.
 */
using System;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// 64-bit tie-breaker for the controlling agent (ICE-CONTROLLING).
    /// </summary>
    internal class ICEControllingAttribute : STUN_Attribute
    {
        #region Fields
        private ulong _value;
        #endregion

        #region Constructors
        public ICEControllingAttribute()
        {
            Type = AttributeType.ICE_CONTROLLING;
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
