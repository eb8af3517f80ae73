// Stand-in for the Android API: Android.Content.BroadcastReceiver.
namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        /// <summary>
        /// The result code of the broadcast being received (set by the sender of a pending intent).
        /// </summary>
        public Android.App.Result ResultCode { get; set; }

        public abstract void OnReceive(Context context, Intent intent);
    }
}
