using System;
using System.Text;
using Ozeki.Common;
using System.Collections.Generic;

namespace Ozeki.Network
{
    /// <summary>
    /// This class represents a STUN or TURN message
    /// </summary>
    public class StunMessage
    {
        /// <summary>
        /// The magic cookie that distinguishes different type of messages and can be used in transaction ids.
        /// </summary>
        public static int MAGIC_COOKIE = (int)0x2112A442;

        /// <summary>
        /// Size of a STUN/TURN message header
        /// </summary>
        private const int HEADER_LENGTH = 20;

        /// <summary>
        /// Auth type of the message
        /// </summary>
        private AuthMechanism _authType;

        /// <summary>
        /// The STUN/TURN/etc attributes of the message.
        /// </summary>
        private List<STUN_Attribute> _attributes = new List<STUN_Attribute>();

        /// <summary>
        /// The value of the message type field in the STUN/TURN message header.
        /// </summary>
        private MessageType _messageType;

        /// <summary>
        /// The message length field value in the STUN/TURN message header.
        /// </summary>
        private int _messageLength;

        /// <summary>
        /// The transaction id field value in the STUN/TURN message header.
        /// </summary>
        private byte[] _transactionId;

        /// <summary>
        /// The protocol of the message
        /// </summary>
        private MessageProtocol _protocol;

        /// <summary>
        /// Gets or sets the message type
        /// </summary>
        internal MessageType MessageType
        {
            get { return _messageType; } 
            private set { _messageType = value; }
        }

        /// <summary>
        /// Gets the message length
        /// </summary>
        public int MessageLength
        {
            get { return _messageLength; }
        }

        /// <summary>
        /// Gets the transaction id value of the message
        /// </summary>
        public byte[] TransactionId 
        {
            get { return _transactionId; }
        }

        /// <summary>
        /// Gets the hexadecimal representation of the transaction id value of the message.
        /// </summary>
        public string TransactionIdString
        {
            get 
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < _transactionId.Length; i++)
                {
                    sb.Append(_transactionId[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the STUN/TURN protocol of the message
        /// </summary>
        internal MessageProtocol MessageProtocol 
        { 
            get { return _protocol; }
            set { _protocol = value; }
        }

        /// <summary>
        /// Initializes a new instance of the StunMessage class.
        /// </summary>
        public StunMessage()
        {
        }

        /// <summary>
        /// Initializes a new instance of the StunMessage class.
        /// </summary>
        /// <param name="protocol">The STUN/TURN protocol of the message.</param>
        /// <param name="type">The type of the message.</param>
        public StunMessage(MessageProtocol protocol, MessageType type)
        {
            _protocol = protocol;
            _messageType = type;
            GenerateTransactionId();
        }

        /// <summary>
        /// Parses a StunMessage object from a byte array.
        /// </summary>
        /// <param name="rawData">The array of bytes representing the specific StunMessage.</param>
        /// <returns>Returns the StunMessage object.</returns>
        public static StunMessage Parse(byte[] rawData)
        {
            try
            {
                StunMessage message = new StunMessage();
                // The header is 20 bytes: 2 for the type, 2 for the length, and 16 for either the
                // cookie plus a 12-byte transaction id or a 16-byte id alone.
                if (rawData.Length < HEADER_LENGTH)
                {
                    throw new StunMessageException("Message header is too short.");
                }

                message.ParseHeader(rawData);
                message.ParseAttributes(rawData);
                message.UpdateAuthType();
                return message;
            }
            catch (Exception e)
            {
                // Every parse failure, including a null rawData or an attribute running past the
                // buffer, is logged and becomes a null result, so callers must check for null.
                LogManager.LogWithCode(LogManager.GetLogger("NAT.MessageParser"), 40205, new object[] { Encoding.ASCII.GetString(rawData), e.Message });
                return null;
            }
        }

        /// <summary>
        /// This function updates the type of authentication used in the message based on 
        /// attributes.
        /// </summary>
        private void UpdateAuthType()
        {
            RealmAttribute realm = (RealmAttribute)GetAttribute(AttributeType.REALM);
            // When a REALM attribute is present the long-term mechanism is chosen, and when it is
            // absent the short-term one is used.
            _authType = realm == null ? AuthMechanism.Short_Term_Credentials : AuthMechanism.Long_Term_Credentials;
        }

        /// <summary>
        /// Parses the STUN header.
        /// </summary>
        /// <param name="data">The data blob that will be used to parse the information out of</param>
        private void ParseHeader(byte[] data)
        {
            UInt16 type = Bigendian.BigendianToUInt16(data, 0);
            _messageType = (MessageType)type;
            _messageLength = Bigendian.BigendianToUInt16(data, 2);
            UInt32 magicCookieFromBytes = Bigendian.BigendianToUInt32(data, 4);
            DetermineProtocolType(magicCookieFromBytes);
            // Classic STUN and the vendor TURN variant use the whole 16 bytes after the length
            // field as the id; the others use the last 12 bytes, after the cookie.
            int tidLength = _protocol == MessageProtocol.ClassicSTUN ||
                            _protocol == MessageProtocol.MS_TURN ? 16 : 12;
            _transactionId = new byte[tidLength];
            Array.Copy(data, HEADER_LENGTH - tidLength, _transactionId, 0, _transactionId.Length);
        }

        /// <summary>
        /// Parses the attributes of the STUN/TURN message.
        /// </summary>
        /// <param name="data">The data blob that will be used to parse the information out of</param>
        private void ParseAttributes(byte[] data)
        {
            _attributes = new List<STUN_Attribute>();
            int offset = HEADER_LENGTH;
            bool messageIntegrityParsed = false;
            // The declared message length is ignored here, so parsing runs to the end of the
            // buffer and any trailing bytes are read as attributes.
            while (offset < data.Length)
            {
                STUN_Attribute attr = STUN_Attribute.Parse(data, offset, _protocol, _transactionId);
                // Once MESSAGE_INTEGRITY has been read, only a FINGERPRINT is still kept; any
                // other attribute after it is skipped but still walked over.
                if (!messageIntegrityParsed || attr.Type == AttributeType.FINGERPRINT)
                {
                    _attributes.Add(attr);
                }
                if (attr.Type == AttributeType.MESSAGE_INTEGRITY)
                {
                    messageIntegrityParsed = true;
                }
                offset += attr.TotalLength;
                // Attributes start on 4-byte boundaries. For example, a TotalLength of 9 gets 3
                // padding bytes, so the next attribute starts 12 bytes later.
                offset += GetPaddingValue(attr.TotalLength);
            }
        }

        /// <summary>
        /// Gets the array of bytes that represent the specific calss instance.
        /// </summary>
        /// <returns>(byte[]) Returns the bytes the represent the calss instance.</returns>
        public byte[] GetBytes()
        {
            // Passing false stops the count at MESSAGE_INTEGRITY. This gives the length the
            // integrity value is computed over, and GetAttributeBytes grows it to the full length
            // later.
            UpdateMessageLength(false);
            UpdateAuthType();
            byte[] result = new byte[HEADER_LENGTH];
            Array.Copy(GetHeaderBytes(), 0, result, 0, HEADER_LENGTH);
            if (_messageLength > 0)
            {
                // The attributes must be built before the length bytes are copied, because
                // GetAttributeBytes updates _messageLength when it reaches MESSAGE_INTEGRITY.
                byte[] attrBytes = GetAttributeBytes();
                UpdateLengthBytes(ref result);
                // This uses the _messageLength value that GetAttributeBytes may have just
                // enlarged.
                Array.Resize(ref result, _messageLength + HEADER_LENGTH);
                Array.Copy(attrBytes, 0, result, HEADER_LENGTH, _messageLength);
            }
            return result;
        }

        /// <summary>
        /// Updates the message integrity attribute and creates one if there is none already
        /// </summary>
        /// <param name="bytes"></param>
        private void UpdateMessageIntegrity(byte[] bytes)
        {
            MessageIntegrityAttribute integrity = (MessageIntegrityAttribute)GetAttribute(AttributeType.MESSAGE_INTEGRITY);
            if (integrity == null)
            {
                // The constructor flag marks this as a classic STUN attribute; a missing USERNAME
                // or REALM is treated as an empty string below.
                integrity = new MessageIntegrityAttribute(_protocol == MessageProtocol.ClassicSTUN);
                _attributes.Add(integrity);
            }

            string username = "";
            UsernameAttribute usernameAttribute = (UsernameAttribute)GetAttribute(AttributeType.USERNAME);
            if (usernameAttribute != null)
            {
                username = usernameAttribute.Value;
            }

            string realm = "";
            RealmAttribute realmAttribute = (RealmAttribute)GetAttribute(AttributeType.REALM);
            if (realmAttribute != null)
            {
                realm = realmAttribute.Value;
            }

            // bytes holds the header and the attribute bytes written so far.
            integrity.CreateIntegrity(_authType, username, realm, bytes);
        }

        /// <summary>
        /// Retrieves the byte array of the message header.
        /// </summary>
        /// <returns></returns>
        private byte[] GetHeaderBytes()
        {
            byte[] result = new byte[HEADER_LENGTH];
            // The length field is filled with the current _messageLength, which may still be the
            // partial length from GetBytes.
            Array.Copy(Bigendian.GetBigendianBytes((UInt16)_messageType), 0, result, 0, 2);
            UpdateLengthBytes(ref result);
            switch (_protocol)
            {
                case MessageProtocol.ClassicSTUN:
                case MessageProtocol.MS_TURN:
                    {
                        Array.Copy(_transactionId, 0, result, 4, _transactionId.Length);
                        break;
                    }
                case MessageProtocol.STUN:
                case MessageProtocol.TURN:
                    {
                        Array.Copy(Bigendian.GetBigendianBytes((UInt32)MAGIC_COOKIE), 0, result, 4, 4);
                        Array.Copy(_transactionId, 0, result, 8, _transactionId.Length);
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Calculates the message length field value in the header.
        /// </summary>
        /// <param name="bytes"></param>
        private void UpdateLengthBytes(ref byte[] bytes)
        {
            Array.Copy(Bigendian.GetBigendianBytes((UInt16)_messageLength), 0, bytes, 2, 2);
        }

        /// <summary>
        /// Updates and retrieves the byte array of all attributes.
        /// </summary>
        /// <returns></returns>
        private byte[] GetAttributeBytes()
        {
            // The buffer starts at the length up to MESSAGE_INTEGRITY and is resized when that
            // attribute is reached, so it can hold any FINGERPRINT that follows.
            byte[] result = new byte[_messageLength];
            UpdateLastAttributes();
            int offset = 0;
            foreach (STUN_Attribute attr in _attributes)
            {
                // IPv6 XOR addresses are XORed with the transaction id as well, so they need the
                // id set before serializing.
                if(attr is XorMappedAddressAttribute && ((XorMappedAddressAttribute)attr).AddressFamily == AddressFamily.IPv6)
                {
                    ((XorMappedAddressAttribute)attr).SetTransactionId(_transactionId);
                }

                if (attr.Type == AttributeType.MESSAGE_INTEGRITY)
                {
                    // The integrity value is computed before its own bytes are copied, so it
                    // covers the header and the attributes before it.
                    UpdateMessageIntegrity(MessagePrefix(result, offset, offset + attr.TotalLength));
                    UpdateMessageLength(true);
                    Array.Resize(ref result, _messageLength);
                }
                if (attr.Type == AttributeType.FINGERPRINT)
                {
                    ((FingerprintAttribute)attr).GenerateValue(MessagePrefix(result, offset, _messageLength));
                }
                
                Array.Copy(attr.GetBytes(), 0, result, offset, attr.TotalLength);
                offset += attr.TotalLength;

                int padding = GetPaddingValue(attr.TotalLength);
                if (padding != 0)
                {
                    for (int i = 0; i < padding; i++)
                    {
                        result[offset + i] = 0;
                    }
                    offset += padding;
                }
            }
            return result;
        }

        /// <summary>
        /// The header, with lengthField as its length, and the first count attribute bytes: what
        /// MESSAGE-INTEGRITY and FINGERPRINT cover (RFC 5389 15.4, 15.5).
        /// </summary>
        private byte[] MessagePrefix(byte[] attributes, int count, int lengthField)
        {
            byte[] result = GetHeaderBytes();
            Array.Copy(Bigendian.GetBigendianBytes((UInt16)lengthField), 0, result, 2, 2);
            Array.Resize(ref result, HEADER_LENGTH + count);
            Array.Copy(attributes, 0, result, HEADER_LENGTH, count);
            return result;
        }

        /// <summary>
        /// Updates the last attributes based on the message type.
        /// </summary>
        private void UpdateLastAttributes()
        {
            // FINGERPRINT is moved to the end first; then for classic STUN, MESSAGE_INTEGRITY is
            // swapped into the last slot, which puts it after FINGERPRINT.
            if (ContainsAttribute(AttributeType.FINGERPRINT))
            {
                FingerprintAttribute fa = (FingerprintAttribute)GetAttribute(AttributeType.FINGERPRINT);
                _attributes.Remove(fa);
                _attributes.Add(fa);
            }
            if (_protocol == MessageProtocol.ClassicSTUN)
            {
                for (int i = 0; i < _attributes.Count; i++)
                {
                    if (_attributes[i].Type == AttributeType.MESSAGE_INTEGRITY && i != _attributes.Count - 1)
                    {
                        STUN_Attribute miAttribute = _attributes[_attributes.Count - 1];
                        _attributes[_attributes.Count - 1] = _attributes[i];
                        _attributes[i] = miAttribute;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the message contains the given attribute.
        /// </summary>
        /// <param name="type">The type of the attribute.</param>
        /// <returns>(bool) Returns true if the STUN/TURN message object contains the attribute, otherwise returns false.</returns>
        internal bool ContainsAttribute(AttributeType type)
        {
            // This relies on Equals comparing only Type, so a fresh attribute of that type works
            // as a search key.
            if (_attributes.Contains(STUN_Attribute.CreateAttribute(type, _protocol)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds an attribute except if itself is of type attr or if it's of an incorrect type
        /// </summary>
        /// <param name="attr"></param>
        public void AddAttribute(STUN_Attribute attr)
        {
            // Contains compares only Type, so a second attribute of a type already in the message
            // is dropped silently.
            if (_attributes.Contains(attr))
            {
                return;
            }

            // If validation fails, the attribute is not added and nothing reports the failure.
            if (attr.Validate(_protocol, _messageType).Equals(AttributeValidationResult.Valid))
            {
                _attributes.Add(attr);
            }
        }

        /// <summary>
        /// Adds an attribute that is unknown to the message.
        /// </summary>
        /// <param name="attributeType">The type of the unknown attribute.</param>
        private void AddUnknownAttribute(AttributeType attributeType)
        {
            UnknownAttributesAttribute ua;
            // A single ERROR_CODE with the unknown-attribute code and a single UNKNOWN_ATTRIBUTES
            // list are shared by every unknown type added.
            if (!_attributes.Contains(new UnknownAttributesAttribute(_protocol == MessageProtocol.ClassicSTUN)))
            {
                ErrorCodeAttribute errCode = new ErrorCodeAttribute(ErrorCode.UnknownAttribute, _protocol == MessageProtocol.ClassicSTUN);
                if (!_attributes.Contains(errCode))
                {
                    _attributes.Add(errCode);
                }
                ua = new UnknownAttributesAttribute(_protocol == MessageProtocol.ClassicSTUN);
                _attributes.Add(ua);
            }
            else
            {
                ua = (UnknownAttributesAttribute)GetAttribute(AttributeType.UNKNOWN_ATTRIBUTES);
            }

            ua.AddAttributeType(attributeType);
        }

        /// <summary>
        /// Retrieves an attribute of a certain type.
        /// </summary>
        /// <param name="attributeType">The type of the attribute.</param>
        /// <returns>(STUN_Attribute) Returns an attribute of a certain type.</returns>
        internal STUN_Attribute GetAttribute(AttributeType attributeType)
        {
            foreach (STUN_Attribute item in _attributes)
            {
                if (item.Type == attributeType)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Updates the message length and message length field.
        /// </summary>
        /// <param name="fullMessage">Determines whether or not to count certain things that should only be in a message.</param>
        private void UpdateMessageLength(bool fullMessage)
        {
            _messageLength = 0;
            for (int i = 0; i < _attributes.Count; i++)
            {
                _attributes[i].UpdateValueLength();
                _messageLength += _attributes[i].TotalLength;
                _messageLength += GetPaddingValue(_attributes[i].TotalLength);
                // With fullMessage false, the count includes MESSAGE_INTEGRITY itself but nothing
                // after it.
                if (!fullMessage && _attributes[i].Type == AttributeType.MESSAGE_INTEGRITY)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Calculates the STUN/TURN attribute padding value.
        /// </summary>
        /// <param name="length">The length of an attribute.</param>
        /// <returns>(int) Returns the attribute padding value.</returns>
        private int GetPaddingValue(int length)
        {
            // This returns the bytes needed to reach the next multiple of 4. For example, length 5
            // gives 3 and length 8 gives 0.
            int b = 4 - length % 4;
            if (b != 4)
            {
                return b;
            }
            return 0;
        }

        /// <summary>
        /// Generates a transaction id for the messages
        /// </summary>
        internal void GenerateTransactionId()
        {
            // Classic STUN and the vendor variant use the full 16 GUID bytes; STUN and TURN use
            // only the first 12, matching the header layout.
            _transactionId = new byte[12];
            switch (_protocol)
            {
                case MessageProtocol.ClassicSTUN:
                case MessageProtocol.MS_TURN:
                    {
                        _transactionId = Guid.NewGuid().ToByteArray();
                        break;
                    }
                case MessageProtocol.STUN:
                case MessageProtocol.TURN:
                    {
                        Array.Copy(Guid.NewGuid().ToByteArray(), 0, _transactionId, 0, 12);
                        break;
                    }
            }
        }

        /// <summary>
        /// Determines the STUN protocol.
        /// </summary>
        /// <param name="magicCookie">The magic cookie that a TURN/STUN message has.</param>
        private void DetermineProtocolType(UInt32 magicCookie)
        {
            // A missing cookie means the older formats. Only the binding and shared-secret types
            // are classic STUN; every other type is treated as the vendor TURN variant.
            if (magicCookie != MAGIC_COOKIE)
            {
                if (_messageType == MessageType.BindingRequest || _messageType == MessageType.BindingResponse ||
                    _messageType == MessageType.BindingErrorResponse || _messageType == MessageType.SharedSecretRequest ||
                    _messageType == MessageType.SharedSecretResponse || _messageType == MessageType.SharedSecretErrorResponse)
                {
                    _protocol = MessageProtocol.ClassicSTUN;
                }
                else
                {
                    _protocol = MessageProtocol.MS_TURN;
                }
            }
            else
            {
                if (_messageType == MessageType.BindingRequest || _messageType == MessageType.BindingResponse ||
                    _messageType == MessageType.BindingErrorResponse)
                {
                    _protocol = MessageProtocol.STUN;
                }
                else
                {
                    _protocol = MessageProtocol.TURN;
                }
            }
        }

        /// <summary>
        /// Determines whether or not a byte blob contains STUN message data.
        /// </summary>
        /// <param name="data">The data to check</param>
        /// <returns></returns>
        internal static bool IsSTUNMessage(byte[] data)
        {
            int messageType = Bigendian.BigendianToUInt16(data, 0);

            // Both top bits of the type are zero in STUN, which keeps other traffic on the same
            // port out. This reads 2 bytes, so data must be at least 2 bytes long.
            int twoZeroBitCheck = messageType & 0xC000;
            //if the first 2 bits are not 0s then this is not a stun message
            if (twoZeroBitCheck != 0)
            {
                return false;
            }

            //if the message type is undefined this is not a stun message
            if (!Enum.IsDefined(typeof(MessageType), (MessageType)messageType))
            {
                return false;
            }

            return true;
        }
    }
}
