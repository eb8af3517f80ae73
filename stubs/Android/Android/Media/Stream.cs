// Stand-in for the Android API: Android.Media.Stream, the audio streams with their own volume.
namespace Android.Media
{
    public enum Stream
    {
        VoiceCall = 0
    }
}
