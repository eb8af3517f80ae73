/*
 * Carries the RESERVATION_TOKEN as raw bytes, starting as an 8-byte array.
 */
using System;

namespace Ozeki.Network
{
    internal class ReservationTokenAttribute : STUN_Attribute
    {
         public ReservationTokenAttribute()
        {
            Type = AttributeType.RESERVATION_TOKEN;
        }

         public byte[] Token
         {
             get { return _token; }
             set { _token = value; }
         }

         private byte[] _token = new byte[8];

        #region Methods
        protected override byte[] GetValueBytes()
        {
            return _token;
        }

        protected override void ParseValue(byte[] data, int offset)
        {
            _token = new byte[ValueLength];
            // Copies ValueLength bytes, so the token takes the wire length, which may differ from
            // 8.
            Buffer.BlockCopy(data,offset,_token,0,ValueLength);
        }

        internal override void UpdateValueLength()
        {
            // Reports 8 whatever the token array holds, so Token needs 8 bytes for this length to
            // match what GetValueBytes writes.
            SetValueLength(8);
        }
        #endregion
    }
}
