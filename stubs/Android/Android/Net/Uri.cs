// Stand-in for the Android API: Android.Net.Uri (only named by NotificationChannel.SetSound).
namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
    }
}
