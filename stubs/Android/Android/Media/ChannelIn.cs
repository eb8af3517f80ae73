// Stand-in for the Android API: Android.Media.ChannelIn, the channel masks of a recording.
namespace Android.Media
{
    public enum ChannelIn
    {
        Default = 1,
        Mono = 16
    }
}
