/*
 * Encodes the MAPPED_ADDRESS layout that the other address attributes inherit: a zero byte, the
 * address family, a big-endian port, then 4 address bytes for IPv4 or 16 otherwise. ParseValue
 * reverses GetValueBytes, and UpdateValueLength sets 8 or 20 from the same family test. Subclasses
 * use the protected constructor and set their own Type, which switches off the Binding Response
 * rule in Validate.
 */
namespace Ozeki.Network
{
    using System;
    using System.Net;
    using Ozeki.Common;

    internal class MappedAddressAttribute : AddressAttribute
    {
        #region Constructors
        protected MappedAddressAttribute()
        {
        }

        public MappedAddressAttribute(bool isClassicSTUNAttribute)
        {
            Type = AttributeType.MAPPED_ADDRESS;
            IsClassicSTUNAttribute = isClassicSTUNAttribute;
        }
        #endregion

        #region Methods
        protected override byte[] GetValueBytes()
        {
            int addressLength = AddressFamily == Network.AddressFamily.IPv4 ? 4 : 16;
            // IPv4 gives 4 + 4 = 8 bytes; any other family gives 4 + 16 = 20.
            var bytes = new byte[addressLength + 4];

            bytes[0] = 0x00;
            bytes[1] = (byte)AddressFamily;
            Array.Copy(Bigendian.GetBigendianBytes(Port), 0, bytes, 2, 2);
            Array.Copy(Address.GetAddressBytes(), 0, bytes, 4, addressLength);
            return bytes;
        }

        protected override void ParseValue(byte[] data, int offset)
        {
            // A non-zero first byte stops parsing with StunMessageException.
            if (data[offset] != 0x00)
                throw new StunMessageException("Invalid Attribute: MAPPED_ADDRESS. (First 8 bits must be 0)");

            // Convert.ToSByte throws OverflowException for a byte above 127.
            int value = Convert.ToSByte(data[offset + 1]);
            AddressFamily = (AddressFamily)value;

            var portBytes = new byte[2];
            Array.Copy(data, offset + 2, portBytes, 0, 2);
            Port = Bigendian.BigendianToUInt16(portBytes, 0);

            // Any family other than IPv4 is read as a 16-byte address.
            int iPLength = AddressFamily == Network.AddressFamily.IPv4 ? 4 : 16;
            var iPBytes = new byte[iPLength];
            Array.Copy(data, offset + 4, iPBytes, 0, iPLength);
            Address = new IPAddress(iPBytes);
            offset += ValueLength;
        }

        internal override void UpdateValueLength()
        {
            int addressLength = AddressFamily == Network.AddressFamily.IPv4 ? 4 : 16;
            SetValueLength(4 + addressLength);
        }

        internal override AttributeValidationResult Validate(MessageProtocol rfc, MessageType messageType)
        {
            // In classic mode only IPv4 passes, whatever the attribute type.
            if (IsClassicSTUNAttribute && AddressFamily != Network.AddressFamily.IPv4)
                return new AttributeValidationResult
                    (AttributeErrorCode.IPError, "Invalid Attribute: " + Type + ". (The address family must be set to IPv4 in Classic STUN messages)");

            if (Type == AttributeType.MAPPED_ADDRESS && messageType != MessageType.BindingResponse)
                return new AttributeValidationResult(
                    AttributeErrorCode.MessageTypeError, 
                    "Invalid Attribute: " + Type + ". (The " + Type + " is only present in Binding Response.)");

            return base.Validate(rfc, messageType);
        }
        #endregion
    }
}
