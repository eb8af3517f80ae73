using System;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// This classes represents a unique STUN/TURN attribute in a message.
    /// </summary>
    public class STUN_Attribute
    {
        /// <summary>
        /// Size of a header in an attribute
        /// </summary>
        internal const int HEADER_LENGTH = 4;

        /// <summary>
        /// The type value of the attribute in concern.
        /// </summary>
        internal AttributeType Type { get; set; }

        /// <summary>
        /// The length of the value of the attribute in bytes.
        /// </summary>
        internal int ValueLength { get; private set; }

        /// <summary>
        /// The overall length of the attribute header and value in bytes.
        /// </summary>
        public int TotalLength { get { return HEADER_LENGTH + ValueLength; } }

        /// <summary>
        /// Gets if the attribute is for classic stun or not.
        /// </summary>
        protected bool IsClassicSTUNAttribute { get; set; }

        /// <summary>
        /// Initializes a new instance of the STUN__Attribute class.
        /// </summary>
        public STUN_Attribute()
        {
            // A new attribute has an empty value, so TotalLength starts at the 4-byte header
            // alone.
            ValueLength = 0;
            IsClassicSTUNAttribute = false;
        }

        /// <summary>
        /// Creates a new STUN/TURN attribute of a given type.
        /// </summary>
        /// <param name="attributeType"></param>
        /// <returns></returns>
        internal static STUN_Attribute CreateAttribute(AttributeType attributeType, MessageProtocol protocol)
        {
            // The length starts at 0; subclasses set the real length through UpdateValueLength
            // before the attribute is written.
            return CreateAttribute(attributeType, 0, protocol);
        }

        /// <summary>
        /// Creates a new STUN/TURN attribute of a given type.
        /// </summary>
        /// <param name="attributeType">The type of the attribute</param>
        /// <param name="valueLength">The length of the value of the attribute.</param>
        /// <returns></returns>
        static private STUN_Attribute CreateAttribute(AttributeType attributeType, int valueLength, MessageProtocol protocol)
        {
            STUN_Attribute result;
            bool classicSTUN = protocol == MessageProtocol.ClassicSTUN;

            switch (attributeType)
            {
                //STUN attributes

                case AttributeType.CHANGE_REQUEST:
                    {
                        result = new ChangeRequestAttribute();
                        break;
                    }
                case AttributeType.CHANGED_ADDRESS:
                    {
                        result = new ChangedAddressAttribute();
                        break;
                    }
                case AttributeType.PASSWORD:
                    {
                        result = new PasswordAttribute();
                        break;
                    }
                case AttributeType.RESPONSE_ADDRESS:
                    {
                        result = new ResponseAddressAttribute();
                        break;
                    }

                // STUN / TURN attributes
                case AttributeType.MAPPED_ADDRESS:
                    {
                        result = new MappedAddressAttribute(classicSTUN);
                        break;
                    }
                case AttributeType.ALTERNATE_SERVER:
                    {
                        result = new AlternateServerAttribute();
                        break;
                    }
                case AttributeType.REFLECTED_FROM:
                    {
                        result = new ReflectedFromAttribute();
                        break;
                    }

                case AttributeType.SOURCE_ADDRESS:
                    {
                        result = new SourceAddressAttribute();
                        break;
                    }

                case AttributeType.ERROR_CODE:
                    {
                        result = new ErrorCodeAttribute();
                        break;
                    }
                case AttributeType.LIFETIME:
                    {
                        result = new LifetimeAttribute();
                        break;
                    }
                case AttributeType.NONCE:
                    {
                        result = new NonceAttribute();
                        break;
                    }
                case AttributeType.REALM:
                    {
                        result = new RealmAttribute();
                        break;
                    }
                case AttributeType.SOFTWARE:
                    {
                        result = new SoftwareAttribute();
                        break;
                    }
                case AttributeType.USERNAME:
                    {
                        result = new UsernameAttribute(classicSTUN);
                        break;
                    }
                case AttributeType.DONT_FRAGMENT:
                    {
                        result = new DontFramgentAttribute();
                        break;
                    }
                case AttributeType.EVEN_PORT:
                    {
                        result = new EvenPortAttribute();
                        break;
                    }
                case AttributeType.CHANNEL_NUMBER:
                    {
                        result = new ChannelNumberAttribute();
                        break;
                    }
                case AttributeType.REQUESTED_TRANSPORT:
                    {
                        result = new RequestedTransportAttribute();
                        break;
                    }
                case AttributeType.CONNECTION_ID:
                    {
                        result = new ConnectionIdAttribute();
                        break;
                    }
                case AttributeType.UNKNOWN_ATTRIBUTES:
                    {
                        result = new UnknownAttributesAttribute(classicSTUN);
                        break;
                    }
                case AttributeType.FINGERPRINT:
                    {
                        result = new FingerprintAttribute();
                        break;
                    }
                case AttributeType.XOR_MAPPED_ADDRESS:
                    {
                        result = new XorMappedAddressAttribute();
                        break;
                    }
                case AttributeType.XOR_RELAYED_ADDRESS:
                    {
                        result = new XorRelayedAddressAttribute();
                        break;
                    }
                case AttributeType.XOR_PEER_ADDRESS:
                    {
                        result = new XorPeerAddressAttribute();
                        break;
                    }
                // The vendor mapped-address type reuses the XOR mapped class, but the Type that
                // Parse gives it still comes from the header.
                case AttributeType.MS_XOR_MAPPED_ADDRESS:
                    {
                        result = new XorMappedAddressAttribute();
                        break;
                    }
                case AttributeType.ICE_CONTROLLED:
                    {
                        result = new ICEControlledAttribute();
                        break;
                    }
                case AttributeType.ICE_CONTROLLING:
                    {
                        result = new ICEControllingAttribute();
                        break;
                    }
                case AttributeType.PRIORITY:
                    {
                        result = new PriorityAttribute();
                        break;
                    }
                case AttributeType.USE_CANDIDATE:
                    {
                        result = new UseCandidateAttribute();
                        break;
                    }
                case AttributeType.DATA:
                    {
                        result = new DataAttribute();
                        break;
                    }
                // Unknown types fall back to the base class, which keeps the type and the length
                // but reads no value and writes ValueLength zero bytes.
                default:
                    {
                        result = new STUN_Attribute { Type = attributeType };
                        break;
                    }
            }

            // The parsed length is set before ParseValue, so subclasses can read it to find how
            // many value bytes to read.
            result.SetValueLength(valueLength);
            return result;
        }

        /// <summary>
        /// Gets the byte array representation of the attribute.
        /// </summary>
        /// <returns>(byte[]) The attribute in byte array format.</returns>
        public byte[] GetBytes()
        {
            byte[] result = new byte[TotalLength];
            Array.Copy(GetHeaderBytes(), 0, result, 0, HEADER_LENGTH);
            // The value array must be at least ValueLength bytes long, or Array.Copy throws.
            Array.Copy(GetValueBytes(), 0, result, HEADER_LENGTH, ValueLength);
            return result;
        }

        /// <summary>
        /// Retrieves the byte array representation of the attribute's message header.
        /// </summary>
        /// <returns></returns>
        private byte[] GetHeaderBytes()
        {
            byte[] result = new byte[HEADER_LENGTH];
            Array.Copy(Bigendian.GetBigendianBytes((UInt16)Type), 0, result, 0, 2);
            Array.Copy(Bigendian.GetBigendianBytes((UInt16)ValueLength), 0, result, 2, 2);
            return result;
        }

        /// <summary>
        /// Function needs to be re-implemented per attribute.
        /// </summary>
        /// <returns></returns>
        protected virtual byte[] GetValueBytes()
        {
            return new byte[ValueLength];
        }

        /// <summary>
        /// Parses a STUN/TURN attribute from a byte array.
        /// </summary>
        /// <param name="data">The byte array data blob.</param>
        /// <param name="offset">The place where the parsing for this attribute starts.</param>
        /// <returns>(STUN_Attribute) The parsed attribute.</returns>
        public static STUN_Attribute Parse(byte[] data, int offset, MessageProtocol protocol, byte[] transactionId)
        {
            // A plain attribute is parsed first only to read the type and length; the typed
            // instance then replaces it.
            STUN_Attribute attribute = new STUN_Attribute();
            attribute.ParseHeader(data, offset);
            AttributeType headerType = attribute.Type;
            attribute = CreateAttribute(headerType, attribute.ValueLength, protocol);
            attribute.Type = headerType;
            if(attribute is XorMappedAddressAttribute)
            {
                ((XorMappedAddressAttribute)attribute).SetTransactionId(transactionId);
            }
            attribute.ParseValue(data, offset + HEADER_LENGTH);
            return attribute;
        }

        /// <summary>
        /// Parses the header of the STUN/TURN attribute.
        /// </summary>
        /// <param name="data">The data blob that will be used to parse the information out of</param>
        /// <param name="offset">The offset that the parsing begins with.</param>
        protected void ParseHeader(byte[] data, int offset)
        {
            int type = Bigendian.BigendianToUInt16(data, offset);
            Type = (AttributeType)type;
            ValueLength = Bigendian.BigendianToUInt16(data, offset + 2);
        }

        /// <summary>
        /// This function needs to be re-implemented per attribute.
        /// </summary>
        /// <param name="data">The data blob that will be used to parse the information out of</param>
        /// <param name="offset">The offset that the parsing begins with.</param>
        protected virtual void ParseValue(byte[] data, int offset)
        {
        }

        /// <summary>
        /// Validates the attribute content in a message.
        /// </summary>
        /// <param name="rfc">The message's stun variant, e.g. RFC_5766 (TURN).</param>
        /// <param name="messageType">The stun_message method type the attribute in, e.g. ALLOCATION_REQUEST.</param>
        /// <returns>(AttributeValidationResult) Returns the result of the validation process.</returns>
        internal virtual AttributeValidationResult Validate(MessageProtocol rfc, MessageType messageType)
        {
            return RFCValidator.Instance.ValidateAttribute(this.Type, rfc, messageType);
        }

        /// <summary>
        /// This function needs to be re-implemented per attribute.
        /// </summary>
        internal virtual void UpdateValueLength()
        {
        }

        /// <summary>
        /// Sets the length of the attribute value.
        /// </summary>
        /// <param name="length">The new length.</param>
        protected void SetValueLength(int length)
        {
            ValueLength = length;
        }

        /// <summary>
        /// Checks if an arbitrary object is equal with the attribute.
        /// </summary>
        /// <param name="obj">The other object.</param>
        /// <returns>(bool) Return true if the two objects are equal, otherwise return false.</returns>
        public override bool Equals(object obj)
        {
            // Equality compares only Type, and the cast throws for objects that are not
            // STUN_Attribute. List.Contains relies on this to find an attribute by its type.
            return ((STUN_Attribute)obj).Type == Type;
        }

        /// <summary>
        /// Returns the hashcode of the STUN_Attribute instance.
        /// </summary>
        /// <returns>(int) Retruns the hashcode.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
