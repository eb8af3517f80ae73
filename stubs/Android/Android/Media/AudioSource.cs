// Stand-in for the Android API: Android.Media.AudioSource, the inputs a recording takes.
namespace Android.Media
{
    public enum AudioSource
    {
        VoiceCommunication = 7
    }
}
