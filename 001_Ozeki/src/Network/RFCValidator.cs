using System.Collections.Generic;
using System;

namespace Ozeki.Network
{
    /// <summary>
    /// This class is used to validate attributes to see if they are valid in certain messages.
    /// </summary>
    sealed class RFCValidator
    {
        /// <summary>
        /// A dictionary that holds precreated lists to help the performance of the program.
        /// </summary>
        private readonly Dictionary<MessageProtocol, List<AttributeType>> _dictionary = new Dictionary<MessageProtocol, List<AttributeType>>();

        /// <summary>
        /// The singleton instance of the RFCValidator class
        /// </summary>
        private static readonly RFCValidator _instance;

        /// <summary>
        /// Returns the singleton instance of the RFCValidator
        /// </summary>
        internal static RFCValidator Instance
        {
            // The instance is built in the static constructor, so every caller shares one set of
            // attribute lists and the lists are never changed after construction.
            get { return _instance; }
        }

        /// <summary>
        /// Static initialization of the singleton
        /// </summary>
        static RFCValidator()
        {
            _instance = new RFCValidator();
        }

        /// <summary>
        /// This function does the actual singleton initialization.
        /// </summary>
        private RFCValidator()
        {
            // Classic STUN gets its own list, which holds the address, password and reflection
            // attributes that the newer STUN list leaves out.
            List<AttributeType> classicStunAttributes = new List<AttributeType>();
            classicStunAttributes.AddRange(new[]
                {
                    AttributeType.MAPPED_ADDRESS, AttributeType.CHANGE_REQUEST, AttributeType.RESPONSE_ADDRESS,
                    AttributeType.SOURCE_ADDRESS, AttributeType.CHANGED_ADDRESS, AttributeType.USERNAME,
                    AttributeType.PASSWORD, AttributeType.MESSAGE_INTEGRITY, AttributeType.ERROR_CODE,
                    AttributeType.UNKNOWN_ATTRIBUTES, AttributeType.REFLECTED_FROM
                });

            List<AttributeType> stunAttributes = new List<AttributeType>();
            stunAttributes.AddRange(new[]
                {
                    AttributeType.MAPPED_ADDRESS, AttributeType.XOR_MAPPED_ADDRESS, AttributeType.USERNAME,
                    AttributeType.MESSAGE_INTEGRITY, AttributeType.FINGERPRINT, AttributeType.ERROR_CODE, AttributeType.REALM,
                    AttributeType.NONCE, AttributeType.SOFTWARE, AttributeType.ALTERNATE_SERVER,
                    AttributeType.UNKNOWN_ATTRIBUTES
                });

            List<AttributeType> ms_turnAttributes = new List<AttributeType>();
            ms_turnAttributes.AddRange(new[]
                {
                    AttributeType.MAPPED_ADDRESS, AttributeType.USERNAME, AttributeType.MESSAGE_INTEGRITY, AttributeType.ERROR_CODE, AttributeType.UNKNOWN_ATTRIBUTES,
                    AttributeType.LIFETIME, AttributeType.DATA, AttributeType.MS_ALTERNATE_SERVER, AttributeType.MS_BANDWIDTH, AttributeType.MS_DESTINATION_ADDRESS, AttributeType.MS_MAGIC_COOKIE,
                    AttributeType.REALM, AttributeType.NONCE, AttributeType.XOR_PEER_ADDRESS, AttributeType.MS_SEQUENCE_NUMBER, AttributeType.MS_SERVICE_QUALITY, AttributeType.MS_VERSION, AttributeType.MS_XOR_MAPPED_ADDRESS
                });

            // TURN adds its relay attributes first and then appends every STUN attribute, so an
            // attribute valid in STUN is also valid in TURN.
            List<AttributeType> turnAttributes = new List<AttributeType>();
            turnAttributes.AddRange(new[]
                {
                    AttributeType.CHANNEL_NUMBER, AttributeType.LIFETIME, AttributeType.XOR_PEER_ADDRESS, AttributeType.DATA,
                    AttributeType.XOR_RELAYED_ADDRESS,
                    AttributeType.EVEN_PORT, AttributeType.REQUESTED_TRANSPORT, AttributeType.DONT_FRAGMENT,
                    AttributeType.RESERVATION_TOKEN, AttributeType.CONNECTION_ID
                });
            // This copies the STUN entries into the TURN list, so adding to stunAttributes after
            // this point would not change the TURN list.
            turnAttributes.AddRange(stunAttributes);

            // Only these four protocols have a list; any other MessageProtocol value makes
            // ValidateAttribute throw KeyNotFoundException.
            _dictionary.Add(MessageProtocol.ClassicSTUN, classicStunAttributes);
            _dictionary.Add(MessageProtocol.STUN, stunAttributes);
            _dictionary.Add(MessageProtocol.TURN, turnAttributes);
            _dictionary.Add(MessageProtocol.MS_TURN, ms_turnAttributes);
        }

        /// <summary>
        /// This function validates an attribute in a given message
        /// </summary>
        /// <param name="type">The type of the attribute</param>
        /// <param name="rfc">The STUN protocol of the attribute</param>
        /// <param name="messageType">The type of the message</param>
        /// <returns>Returns the result of the validation</returns>
        public AttributeValidationResult ValidateAttribute(AttributeType type, MessageProtocol rfc, MessageType messageType)
        {
            // Only membership in the protocol list is checked, so messageType is ignored and an
            // allowed attribute is valid in any message type.
            if (!_dictionary[rfc].Contains(type))
            {
                return new AttributeValidationResult(AttributeErrorCode.RFCError, "Invalid Attribute: " + type.ToString() + ". (The " + rfc.ToString() + " does not support that attribute.)");
            }

            return AttributeValidationResult.Valid;
        }
    }
}
