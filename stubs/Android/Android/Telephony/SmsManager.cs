// Stand-in for the Android API: Android.Telephony.SmsManager. It hands each SMS to the phone's radio,
// which fires the sent and delivery pending intents back.
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Runtime;

namespace Android.Telephony
{
    public class SmsManager : Java.Lang.Object
    {
        /// <summary>
        /// UCS-2 text: 70 characters in one SMS, 67 in each part of a longer one.
        /// </summary>
        const int SinglePartLength = 70;
        const int MultiPartLength = 67;

        SmsManager(int subscriptionId)
        {
            SubscriptionId = subscriptionId;
        }

        /// <summary>
        /// The manager of the default SMS subscription (the SIM in the first slot).
        /// </summary>
        public static SmsManager Default => new SmsManager(Radio.SimCards.Count == 0 ? -1 : Radio.SimCards[0].SubscriptionId);

        public static SmsManager GetSmsManagerForSubscriptionId(int subId)
        {
            return new SmsManager(subId);
        }

        public int SubscriptionId { get; }

        /// <summary>
        /// The carrier's settings for sending SMS; the phone's carrier sets none.
        /// </summary>
        public Bundle CarrierConfigValues => new Bundle();

        public IList<string> DivideMessage(string text)
        {
            var parts = new List<string>();
            int size = text.Length <= SinglePartLength ? SinglePartLength : MultiPartLength;
            for (int i = 0; i < text.Length; i += size)
                parts.Add(text.Substring(i, System.Math.Min(size, text.Length - i)));
            if (parts.Count == 0)
                parts.Add("");
            return parts;
        }

        public void SendTextMessage(string destinationAddress, string scAddress, string text, PendingIntent sentIntent, PendingIntent deliveryIntent)
        {
            Radio.Send(SubscriptionId, destinationAddress, new[] { text }, new[] { sentIntent }, new[] { deliveryIntent });
        }

        public void SendMultipartTextMessage(string destinationAddress, string scAddress, IList<string> parts, IList<PendingIntent> sentIntents, IList<PendingIntent> deliveryIntents)
        {
            Radio.Send(SubscriptionId, destinationAddress, parts, sentIntents, deliveryIntents);
        }
    }
}
