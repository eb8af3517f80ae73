// Stand-in for the Android API: Android.Media.AudioUsageKind, what a sound is played for.
namespace Android.Media
{
    public enum AudioUsageKind
    {
        VoiceCommunication = 2
    }
}
