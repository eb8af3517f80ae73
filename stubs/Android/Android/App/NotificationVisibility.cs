// Stand-in for the Android API: Android.App.NotificationVisibility.
namespace Android.App
{
    public enum NotificationVisibility
    {
        Secret = -1,
        Public = 1,
    }
}
