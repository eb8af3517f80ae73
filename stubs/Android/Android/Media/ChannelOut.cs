// Stand-in for the Android API: Android.Media.ChannelOut, the channel masks of a playback.
namespace Android.Media
{
    public enum ChannelOut
    {
        Default = 1,
        Mono = 4,
        Stereo = 12
    }
}
