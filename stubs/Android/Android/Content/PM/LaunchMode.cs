// Stand-in for the Android API: Android.Content.PM.LaunchMode.
namespace Android.Content.PM
{
    public enum LaunchMode
    {
        SingleTop = 1,
    }
}
