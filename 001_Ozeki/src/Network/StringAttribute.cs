/*
 * Base for text-valued STUN attributes. The value is stored as a string and encoded as UTF-8. It
 * goes through SASLprep unless the attribute is classic STUN. The value length is recalculated
 * every time Value is assigned. Classic values are padded with spaces to a multiple of 4
 * characters. Validate rejects a value whose encoded byte count exceeds MaxLength.
 */
using System;
using System.Text;
using Ozeki.Common;

namespace Ozeki.Network
{
    internal abstract class StringAttribute : STUN_Attribute
    {
        private string _value = string.Empty;

        protected StringAttribute()
        {
            Encoding = new UTF8Encoding();
            IsClassicSTUNAttribute = false;
            // Default limit of 127, compared in Validate against the UTF-8 byte count of the
            // value.
            MaxLength = 127;
            // This handler keeps ValueLength in step with every assignment made through Value.
            ValueChanged += StringAttribute_ValueChanged;
        }

        public int MaxLength { get; set; }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value; 
                this.OnValueChange(EventArgs.Empty);
            }
        }

        protected Encoding Encoding { get; set; }

        protected override byte[] GetValueBytes()
        {
            if (IsClassicSTUNAttribute) 
            {
                // pad value to be a multiple of 4
                int pad = Value.Length % 4;

                if (pad != 0)
                    for (int i = 0; i < (4 - pad); i++)
                        _value += " "; 
            } 

            var result = !IsClassicSTUNAttribute ? Saslprep.SASLprep(_value) : _value;
            return Encoding.GetBytes(result);
        }

        protected override void ParseValue(byte[] data, int offset)
        {
            // Reads exactly ValueLength bytes from offset, so ValueLength must already hold the
            // attribute's length. Assigning the field directly skips the length recalculation.
            _value = Encoding.GetString(data, offset, ValueLength); 
        }

        /// <summary>
        /// Length is that of the bytes GetValueBytes writes: classic values padded to a multiple of
        /// 4, others in encoded bytes after SASLprep.
        /// </summary>
        internal override void UpdateValueLength()
        {
            if (IsClassicSTUNAttribute) 
            {
                //modulo 4 lenth value for classic stun mesages
                int pad = Value.Length % 4;
                // Rounds up the same way GetValueBytes pads. With 5 characters, 5 + 3 = 8. With 8
                // characters, 8 + (4 - 0) % 4 = 8, so an aligned length gets no extra padding.
                SetValueLength(Value.Length + (4 - pad) % 4);
            }
            else
                this.SetValueLength(Encoding.GetByteCount(Saslprep.SASLprep(_value)));
        }

        internal override AttributeValidationResult Validate(MessageProtocol rfc, MessageType messageType)
        {
            // The limit is checked in encoded bytes, like the length above.
            if (Encoding.GetByteCount(_value) > MaxLength)
                return new AttributeValidationResult(AttributeErrorCode.MessageTypeError, "Invalid Attribute: " + Type.ToString() + ". (Value string is too long.)");

            return base.Validate(rfc, messageType);
        }

        private event EventHandler ValueChanged;

        private void OnValueChange(EventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, e);
        }

        private void StringAttribute_ValueChanged(object sender, System.EventArgs e)
        {
            this.UpdateValueLength();
        }
    }
}
