// Stand-in for the Android API: Android.Media.AudioAttributes (only named by NotificationChannel.SetSound).
namespace Android.Media
{
    public sealed class AudioAttributes : Java.Lang.Object
    {
        AudioAttributes()
        {
        }
    }
}
