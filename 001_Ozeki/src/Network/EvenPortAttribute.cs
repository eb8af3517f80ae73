/*
 * Encodes the EVEN_PORT attribute as a one-byte value whose top bit holds ReservePortNumber.
 */
namespace Ozeki.Network
{
    using System;

    internal class EvenPortAttribute : STUN_Attribute 
    {
        #region Fields
        private bool _reservePortNumber;
        #endregion

        #region Constructors
        public EvenPortAttribute()
        {
            Type = AttributeType.EVEN_PORT;
        }
        #endregion

        #region Properties
        public bool ReservePortNumber
        {
            get { return _reservePortNumber; }
            set { _reservePortNumber = value; }
        }
        #endregion

        #region Methods
        protected override byte[] GetValueBytes()
        {
            var bytes = new byte[ValueLength];
            // True becomes 0x80 and false 0x00, with the low seven bits zero; the buffer is sized
            // from ValueLength, so UpdateValueLength must set it to 1 first.
            bytes[0] = (byte) (Convert.ToInt32(_reservePortNumber) << 7);
            return bytes;
        }

        protected override void ParseValue(byte[] data, int offset)
        {
            int value = data[offset];
            // Only bit 7 is read; other bits in the byte are ignored.
            _reservePortNumber = ((value & 1 << 7) != 0);
        }

        internal override void UpdateValueLength()
        {
            SetValueLength(1);
        }
        #endregion
    }
}
