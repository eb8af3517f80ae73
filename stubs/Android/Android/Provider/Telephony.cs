// Stand-in for the Android API: Android.Provider.Telephony.Sms.Intents. The phone's SMS_RECEIVED
// broadcast carries its PDUs in the byte array extra "pdus", each PDU after its two-byte length.
using Android.Content;
using Android.Telephony;

namespace Android.Provider
{
    public static class Telephony
    {
        public static class Sms
        {
            public static class Intents
            {
                public const string SmsReceivedAction = "android.provider.Telephony.SMS_RECEIVED";

                public static SmsMessage[] GetMessagesFromIntent(Intent intent)
                {
                    var packed = intent.GetByteArrayExtra("pdus");
                    var format = intent.GetStringExtra("format");
                    var messages = new System.Collections.Generic.List<SmsMessage>();
                    for (int i = 0; packed != null && i < packed.Length;)
                    {
                        int length = (packed[i] << 8) | packed[i + 1];
                        var pdu = new byte[length];
                        System.Array.Copy(packed, i + 2, pdu, 0, length);
                        messages.Add(SmsMessage.CreateFromPdu(pdu, format));
                        i += 2 + length;
                    }
                    return messages.ToArray();
                }
            }
        }
    }
}
