/*
 * Holds a STUN UNKNOWN-ATTRIBUTES attribute, a list of attribute type codes that are each written
 * as a big-endian 16-bit value. Callers add types with AddAttributeType and then call
 * UpdateValueLength, after which GetValueBytes serializes into a buffer of that length. In classic
 * mode an odd count is padded by repeating the last type, and ParseValue drops such a repeat when
 * reading.
 */
namespace Ozeki.Network
{
    using System;
    using System.Collections.Generic;
    using Ozeki.Common;

    internal class UnknownAttributesAttribute : STUN_Attribute
    {
        #region Fields
        private readonly List<AttributeType> _attributeTypes;
        #endregion

        #region Constructors
        public UnknownAttributesAttribute(bool isClassicSTUNAttribute)
        {
            Type = AttributeType.UNKNOWN_ATTRIBUTES;
            _attributeTypes = new List<AttributeType>();
            IsClassicSTUNAttribute = isClassicSTUNAttribute;
        }
        #endregion

        #region Properties
        public List<AttributeType> Attributes
        {
            get { return _attributeTypes; }
        }
        #endregion

        #region Methods
        protected override byte[] GetValueBytes()
        {
            // The buffer is sized from ValueLength, so UpdateValueLength must run after the last
            // AddAttributeType, or the copies below can overrun the buffer.
            var bytes = new byte[ValueLength];

            for (int i = 0; i < _attributeTypes.Count; ++i)
                Array.Copy(Bigendian.GetBigendianBytes((ushort)_attributeTypes[i]), 0, bytes, i * 2, 2);

            // This is the classic padding: with 3 types the value is 8 bytes, and the third type
            // is written again at offset 6.
            if (IsClassicSTUNAttribute && _attributeTypes.Count % 2 != 0)
                Array.Copy(Bigendian.GetBigendianBytes((ushort)_attributeTypes[_attributeTypes.Count - 1]), 0, bytes, _attributeTypes.Count * 2, 2);

            return bytes;
        }

        protected override void ParseValue(byte[] data, int offset)
        {
            // Reads one type per two bytes; with ValueLength 8 it reads at offsets 0, 2, 4 and 6.
            for (int i = 0; i < ValueLength; i += 2)
            {
                var type = (AttributeType)Bigendian.BigendianToUInt16(data, offset + i);

                // Every reported type is kept; only the classic padding (the last type repeated in
                // the final slot) is dropped.
                if (!(IsClassicSTUNAttribute && i == ValueLength - 2 && _attributeTypes.Count > 0 &&
                      _attributeTypes[_attributeTypes.Count - 1] == type))
                    _attributeTypes.Add(type);
            }
        }

        internal override void UpdateValueLength()
        {
            int length = _attributeTypes.Count * 2;
            // Follows the same rule as GetValueBytes: 3 types give 6 + 2 = 8 bytes, and 2 types
            // give 4.
            if (IsClassicSTUNAttribute && _attributeTypes.Count % 2 != 0)
                length += 2;
            SetValueLength(length);
        }

        public void AddAttributeType(AttributeType type)
        {
            _attributeTypes.Add(type);
        }

        internal override AttributeValidationResult Validate(MessageProtocol rfc, MessageType messageType)
        {
            // Shifting off the low four bits accepts only type codes 0x110 to 0x11F; for example,
            // 0x111 >> 4 = 0x11.
            if (((int)messageType >> 4) != 0x11)
                return new AttributeValidationResult(
                    AttributeErrorCode.MessageTypeError, 
                    "Invalid Attribute: " + Type + ". (The " + Type + " is only present in Error Responses.)");
            
            return base.Validate(rfc, messageType);
        }
        #endregion
    }
}
