// Stand-in for the Android API: Android.Media.AudioTrackMode, how data reaches an AudioTrack.
namespace Android.Media
{
    public enum AudioTrackMode
    {
        Stream = 1
    }
}
