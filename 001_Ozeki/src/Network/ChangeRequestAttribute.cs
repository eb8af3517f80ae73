/*
 * Encodes and decodes the CHANGE_REQUEST attribute, a 4-byte value whose last byte holds two
 * flags, one for a different IP and one for a different port. UpdateValueLength fixes the length
 * at 4, and GetValueBytes sizes its buffer from ValueLength, so the length must be set before
 * serializing. Validation rejects the attribute outside Binding Requests and otherwise defers to
 * the base checks.
 */
namespace Ozeki.Network
{
    using System;
    using Ozeki.Common;

    internal class ChangeRequestAttribute : STUN_Attribute
    {
        #region Fields
        private bool _changeIp;
        private bool _changePort;
        #endregion

        #region Constructors
        public ChangeRequestAttribute()
            : this(false, false)
        {
        }

        public ChangeRequestAttribute(bool changeIp, bool changePort)
        {
            Type = AttributeType.CHANGE_REQUEST;
            _changeIp = changeIp;
            _changePort = changePort;
        }
        #endregion

        #region Properties
        public bool ChangeIp
        {
            get { return _changeIp; }
            set { _changeIp = value; }
        }

        public bool ChangePort
        {
            get { return _changePort; }
            set { _changePort = value; }
        }
        #endregion



        #region Methods
        protected override byte[] GetValueBytes()
        {
            var bytes = new byte[ValueLength];
            // Change-IP is bit 2 (0x04) and change-port is bit 1 (0x02) of byte 3; with both set
            // the byte is 0x06, and bytes 0 to 2 stay zero.
            bytes[3] = (byte)(Convert.ToInt32(_changeIp) << 2 | Convert.ToInt32(_changePort) << 1);
            return bytes;
        }

        protected override void ParseValue(byte[] data, int offset)
        {
            int value = data[offset + 3];
            _changeIp = ((value & 1 << 2) != 0);
            _changePort = ((value & 1 << 1) != 0);
        }

        internal override void UpdateValueLength()
        {
            SetValueLength(4);
        }

        internal override AttributeValidationResult Validate(MessageProtocol rfc, MessageType messageType)
        {
            if (messageType != MessageType.BindingRequest)
                return new AttributeValidationResult
                    (AttributeErrorCode.MessageTypeError, "Invalid Attribute: " + Type + ". (The " + Type + " is only present in Binding Request.)");

            return base.Validate(rfc, messageType);
        }
        #endregion
    }
}
