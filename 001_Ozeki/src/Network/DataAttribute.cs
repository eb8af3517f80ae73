/*
 * Carries an arbitrary byte payload as the DATA attribute; the value is sent as it is and its
 * length is the array length.
 */
namespace Ozeki.Network
{
    using System;

    internal class DataAttribute : STUN_Attribute
    {
        #region Fields
        private byte[] _value;
        #endregion

        #region Constructors
        public DataAttribute()
        {
            Type = AttributeType.DATA;
        }
        #endregion

        #region Properties
        public byte[] Value
        {
            get { return _value; }
            set { _value = value; }
        }
        #endregion

        #region Methods
        protected override byte[] GetValueBytes()
        {
            return _value;
        }

        protected override void ParseValue(byte[] data, int offset)
        {
            // Copies everything from offset up to four bytes short of the end of data, rather than
            // using ValueLength.
            int length = data.Length - 4 - offset;
            _value = new byte[length];
            Array.Copy(data, offset, _value, 0, length);
        }

        internal override void UpdateValueLength()
        {
            // Value must be set first; a null array makes this throw.
            SetValueLength(_value.Length);
        }
        #endregion
    }
}
