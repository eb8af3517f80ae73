// Stand-in for the Android API: Android.Content.TrimMemory (levels passed to OnTrimMemory).
namespace Android.Content
{
    public enum TrimMemory
    {
    }
}
