/*
 * Holds a STUN MESSAGE-INTEGRITY attribute whose value is a 20-byte HMAC-SHA1 digest. For sending,
 * Password is set and CreateIntegrity hashes the given bytes, which replaces the stored value that
 * GetValueBytes writes out. For a received message, ParseValue copies the 20 bytes from the wire
 * into the same field, and Value exposes it for comparison.
 */
namespace Ozeki.Network
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using Ozeki.Common;

    internal class MessageIntegrityAttribute : STUN_Attribute
    {
        #region Fields
        private readonly UTF8Encoding _encoding;
        /// <summary>
        /// Starts as 20 zero bytes, so the attribute can be written at its fixed length before
        /// CreateIntegrity fills it.
        /// </summary>
        private byte[] _value = new byte[20];
        /// <summary>
        /// CreateIntegrity is the only reader, so Password must be set before that call.
        /// </summary>
        private string _password = string.Empty;
        #endregion

        #region Constructors
        public MessageIntegrityAttribute(bool isClassicSTUNAttribute)
        {
            Type = AttributeType.MESSAGE_INTEGRITY;
            IsClassicSTUNAttribute = isClassicSTUNAttribute;
            _encoding = new UTF8Encoding();
        }
        #endregion

        #region Properties
        public string Password
        {
            set { _password = value; }
        }

        public byte[] Value
        {
            get { return _value; }
        }
        #endregion

        #region Methods
        protected override byte[] GetValueBytes()
        {
            return _value;
        }

        protected override void ParseValue(byte[] data, int offset)
        {
            // Keeps the received 20-byte hash in this attribute.
            base.ParseValue(data, offset);
            _value = new byte[20];
            // Reads exactly 20 bytes from offset, so data must hold at least offset + 20 bytes.
            Array.Copy(data, offset, _value, 0, 20);
        }

        internal override void UpdateValueLength()
        {
            //20-byte HMAC-SHA1 is the fixed length hash value of the Message-Integrity
            SetValueLength(20);
        }

        public void CreateIntegrity(AuthMechanism credentials, string username, string realm, byte[] bytes)
        {
            var key = new byte[16];

            switch (credentials)
            {
                case AuthMechanism.Long_Term_Credentials:
                    using (var md5 = MD5.Create())
                    {
                        // The long-term key is the MD5 of the UTF-8 string
                        // username:realm:password, with the password passed through SASLprep
                        // first, which gives a 16-byte key.
                        var keyString = string.Format("{0}:{1}:{2}", username, realm, Saslprep.SASLprep(_password));
                        key = md5.ComputeHash(_encoding.GetBytes(keyString));    
                    }
                    break;

                case AuthMechanism.Short_Term_Credentials:
                   // The short-term key is just the UTF-8 bytes of the prepared password, so its
                   // length follows the password.
                   key = _encoding.GetBytes(Saslprep.SASLprep(_password));
                    break;
            }

            using (var hmacsha1 = new HMACSHA1(key))
            {
                _value = hmacsha1.ComputeHash(bytes, 0, bytes.Length);    
            }
        }

        internal override AttributeValidationResult Validate(MessageProtocol rfc, MessageType messageType)
        {
            // Only classic mode restricts the message type; other modes go straight to base
            // validation.
            if(IsClassicSTUNAttribute)
            {
                if(messageType != MessageType.BindingRequest && messageType != MessageType.BindingResponse)
                    return new AttributeValidationResult
                        (AttributeErrorCode.MessageTypeError, "Invalid Attribute: " + Type + ". (The " + Type + " is only present in Binding Requests or Binding Responses.)"); 
            }

            return base.Validate(rfc, messageType);
        }
        #endregion
    }
}
