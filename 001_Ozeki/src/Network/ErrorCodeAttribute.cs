/*
 * Encodes the ERROR_CODE attribute: two zero bytes, the hundreds digit of the code, the remainder,
 * then the reason phrase as UTF-8. The phrase comes from ErrorCodeCollection through SetErrorCode
 * or from the wire through ParseValue; the constructor without a code leaves it null, so one of
 * them must run before UpdateValueLength or GetValueBytes. In classic mode the phrase is padded
 * with spaces and the length includes that padding. Validation bounds differ between classic and
 * non-classic mode.
 */
namespace Ozeki.Network
{
    using System;
    using System.Text;

    internal class ErrorCodeAttribute : STUN_Attribute
    {
        #region Fields
        private ErrorCode _errorCode;
        private string _reasonPhrase;
        private readonly UTF8Encoding _encoding;
        /// <summary>
        /// Reason phrases whose UTF-8 byte count reaches this limit fail non-classic validation.
        /// </summary>
        private const int _REASONPHRASE_MAXLENGTH = 763;
        #endregion

        #region Constructors
        public ErrorCodeAttribute()
            : this(false)
        {
        }

        public ErrorCodeAttribute(bool isClassicSTUNAttribute)
        {
            Type = AttributeType.ERROR_CODE;
            _encoding = new UTF8Encoding();
            IsClassicSTUNAttribute = isClassicSTUNAttribute;
        }

        public ErrorCodeAttribute(ErrorCode errorCode, bool isClassicSTUNAttribute)
        {
            Type = AttributeType.ERROR_CODE;
            _encoding = new UTF8Encoding();
            SetErrorCode(errorCode);
            IsClassicSTUNAttribute = isClassicSTUNAttribute;
        }
        #endregion

        #region Properties
        public ErrorCode ErrorCode
        {
            get { return _errorCode; }
        }

        public string ReasonPhrase
        {
            get { return _reasonPhrase; }
        }

        private int Class
        {
            // Hundreds digit of the code; for 420 this gives class 4, and ErrorNumber gives 20.
            get { return (int)_errorCode / 100; }
        }

        private int ErrorNumber
        {
            get { return (int)_errorCode % 100; }
        }

        private int ReasonPhraseLength
        {
            get
            {
                int mod = _reasonPhrase.Length % 4;
                return _reasonPhrase.Length + (4 - mod);
            }
        }

        #endregion

        #region Methods
        protected override byte[] GetValueBytes()
        {
            // The buffer is sized from ValueLength, so UpdateValueLength must run after the phrase
            // is set for the phrase bytes to fit.
            var bytes = new byte[ValueLength];
            bytes[0] = 0x00;
            bytes[1] = 0x00;
            bytes[2] = (byte)Class;
            bytes[3] = (byte)ErrorNumber;

            string reason = _reasonPhrase;
            if (IsClassicSTUNAttribute)
            {
                var mod = _reasonPhrase.Length % 4;
                for (int i = 0; i < 4 - mod; i++)
                    reason += " ";
            }
            byte[] reasonBytes = _encoding.GetBytes(reason);
            Array.Copy(reasonBytes, 0, bytes, 4, reasonBytes.Length);
            return bytes;
        }

        protected override void ParseValue(byte[] data, int offset)
        {
            int value = data[offset + 2] << 4;
            value = value >> 4;
            int reminder = data[offset + 3];

            // Rebuilds the code from class and number; bytes 4 and 1 give 4 * 100 + 1 = 401.
            _errorCode = (ErrorCode)(value * 100 + reminder);
            // The phrase spans the rest of the value, so ValueLength must already hold the
            // attribute's value length when this runs.
            _reasonPhrase = _encoding.GetString(data, offset + 4, ValueLength - 4);
            base.ParseValue(data, offset);
        }

        internal override void UpdateValueLength()
        {
            int reasonPhrasePaddedLength = _reasonPhrase.Length;
            if(IsClassicSTUNAttribute)
            {
                var mod = _reasonPhrase.Length % 4;
                reasonPhrasePaddedLength = _reasonPhrase.Length + (4 - mod);  
            }
            SetValueLength(4 + reasonPhrasePaddedLength);
        }

        internal override AttributeValidationResult Validate(MessageProtocol rfc, MessageType messageType)
        {
            if (IsClassicSTUNAttribute)
            {
                // Classic mode allows classes 1 to 6 and requires a length that is a multiple of
                // 4; the other mode allows 3 to 6 and caps the phrase byte count instead.
                if (Class < 1 || Class > 6)
                    return new AttributeValidationResult
                        (AttributeErrorCode.ErrorCodeError, "Invalid Attribute: " + Type + ". (The Class value MUST be between 1 and 6.)");

                if (ValueLength % 4 != 0)
                    return new AttributeValidationResult
                        (AttributeErrorCode.ErrorCodeError, "Invalid Attribute: " + Type + ". (The length of the value MUST be a multiple of 4.)");
            }
            else
            {
                if (Class < 3 || Class > 6)
                    return new AttributeValidationResult
                        (AttributeErrorCode.ErrorCodeError, "Invalid Attribute: " + Type + ". (The Class value MUST be between 3 and 6.)");

                if (_encoding.GetByteCount(_reasonPhrase) >= _REASONPHRASE_MAXLENGTH)
                    return new AttributeValidationResult
                        (AttributeErrorCode.ErrorCodeError, "Invalid Attribute: " + Type + ". (The length of the reason phrase is too long.)");
            }

            if (ErrorNumber < 0 || ErrorNumber > 99)
                return new AttributeValidationResult
                    (AttributeErrorCode.ErrorCodeError, "Invalid Attribute: " + Type + ". (The Number value MUST be between 0 and 99.)");

            // The message type shifted right four bits must equal 0x11, so only values 0x110 to
            // 0x11F pass; the message text names error responses.
            if (((int)messageType >> 4) != 0x11)
                return new AttributeValidationResult
                    (AttributeErrorCode.MessageTypeError, "Invalid Attribute: " + Type + ". (The " + Type + " attribute is used only in error response messages.)");

            return base.Validate(rfc, messageType);
        }

        internal void SetErrorCode(ErrorCode errorCode)
        {
            _errorCode = errorCode;
            // The lookup throws KeyNotFoundException for a code that ErrorCodeCollection has no
            // phrase for.
            _reasonPhrase = ErrorCodeCollection.Instance.GetReasonPhrase(errorCode);
        }
        #endregion
    }
}
