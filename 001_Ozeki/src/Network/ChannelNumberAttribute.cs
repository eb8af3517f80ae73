/*
 * Holds a channel number in a 4-byte value: the number as a big-endian 16-bit field followed by
 * two zero bytes, with the length fixed at 4.
 */
namespace Ozeki.Network
{
    using System;
    using Ozeki.Common;

    internal class ChannelNumberAttribute : STUN_Attribute
    {
        #region Fields
         private int _channelNumber;
        #endregion

        #region Constructors
        public ChannelNumberAttribute()
        {
            Type = AttributeType.CHANNEL_NUMBER;
        }
        #endregion

        #region Properties
        public int ChannelNumber
        {
            get { return _channelNumber; }
            set { _channelNumber = value; }
        }
        #endregion

        #region Methods
        internal override void UpdateValueLength()
        {
            SetValueLength(4);
        }

        protected override byte[] GetValueBytes()
        {
            var bytes = new byte[4];
            // The int is cut to 16 bits before writing, so 0x4001 becomes 40 01 00 00 and anything
            // above 0xFFFF loses its high bits.
            Array.Copy(Bigendian.GetBigendianBytes((UInt16)_channelNumber), 0, bytes, 0, 2);
            return bytes;
        }

        protected override void ParseValue(byte[] data, int offset)
        {
            // Only the first two bytes are read; the trailing two are ignored.
            _channelNumber = Bigendian.BigendianToUInt16(data, offset);
        }
        #endregion
    }
}
