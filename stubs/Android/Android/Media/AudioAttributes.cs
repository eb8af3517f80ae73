// Stand-in for the Android API: Android.Media.AudioAttributes, what a sound is for (named by
// NotificationChannel.SetSound, built for an AudioTrack). The phone plays every sound alike, so it
// keeps none of them.
namespace Android.Media
{
    public sealed class AudioAttributes : Java.Lang.Object
    {
        AudioAttributes()
        {
        }

        public class Builder : Java.Lang.Object
        {
            public Builder SetUsage(AudioUsageKind usage)
            {
                return this;
            }

            public Builder SetLegacyStreamType(Stream streamType)
            {
                return this;
            }

            public Builder SetFlags(AudioFlags flags)
            {
                return this;
            }

            public AudioAttributes Build()
            {
                return new AudioAttributes();
            }
        }
    }
}
