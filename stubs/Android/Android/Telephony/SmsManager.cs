// Stand-in for the Android API: Android.Telephony.SmsManager (the carrier configuration only, for now).
using Android.OS;

namespace Android.Telephony
{
    public class SmsManager : Java.Lang.Object
    {
        SmsManager()
        {
        }

        public static SmsManager Default { get; } = new SmsManager();

        /// <summary>
        /// The carrier's settings for sending SMS; the phone's carrier sets none.
        /// </summary>
        public Bundle CarrierConfigValues => new Bundle();
    }
}
