/*
 * Encodes the requested transport protocol in a 4-byte value whose first byte is the Protocols
 * value and whose other three bytes are zero. The protocol defaults to Protocols.UDP.
 */
namespace Ozeki.Network
{
    using System;
    using Ozeki.Common;

    internal class RequestedTransportAttribute : STUN_Attribute
    {
        #region Fields
        private Protocols _protocol;
        #endregion

        #region Constructors
        public RequestedTransportAttribute()
        {
            Type = AttributeType.REQUESTED_TRANSPORT;
            _protocol = Protocols.UDP;
        }
        #endregion

        #region Properties
        public Protocols Protocol
        {
            get { return _protocol; }
            set { _protocol = value; }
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
            // Shifting left 8 puts the protocol in the high byte of the 16-bit field, so a
            // Protocols value n becomes n * 256, written as bytes n and 0.
            var protocolType = (UInt16) ((int)_protocol << 8);
            Array.Copy(Bigendian.GetBigendianBytes(protocolType), 0, bytes, 0, 2);
            return bytes;
        }

        protected override void ParseValue(byte[] data, int offset)
        {
            int value = Bigendian.BigendianToUInt16(data, offset);
            // Shifting right 8 drops the second byte and keeps only the first.
            value = value >> 8;
            _protocol = (Protocols)value;
        }
        #endregion
    }
}
