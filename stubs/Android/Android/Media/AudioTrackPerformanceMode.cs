// Stand-in for the Android API: Android.Media.AudioTrackPerformanceMode.
namespace Android.Media
{
    public enum AudioTrackPerformanceMode
    {
        LowLatency = 1
    }
}
