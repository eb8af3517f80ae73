// Stand-in for the Android API: Android.App.NotificationImportance.
namespace Android.App
{
    public enum NotificationImportance
    {
        Min = 1,
        High = 4,
    }
}
