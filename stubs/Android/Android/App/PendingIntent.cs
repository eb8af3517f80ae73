// Stand-in for the Android API: Android.App.PendingIntent, an intent kept for later sending.
using Android.Content;

namespace Android.App
{
    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent, bool broadcast)
        {
            Intent = intent;
            IsBroadcast = broadcast;
        }

        internal Intent Intent { get; }

        internal bool IsBroadcast { get; }

        /// <summary>
        /// Sends the intent with the result code (a broadcast's receivers read it from ResultCode).
        /// </summary>
        public void Send(Result code)
        {
            if (IsBroadcast)
                Android.Runtime.DeviceHost.SendBroadcast(Intent, code);
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, false);
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, true);
        }
    }
}
