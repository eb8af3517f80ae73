// Stand-in for the Android API: Android.Media.AudioFormat, the format of an AudioRecord or AudioTrack.
namespace Android.Media
{
    public class AudioFormat : Java.Lang.Object
    {
        AudioFormat(int sampleRate, int channelCount)
        {
            SampleRate = sampleRate;
            ChannelCount = channelCount;
        }

        public int SampleRate { get; }

        public int ChannelCount { get; }

        /// <summary>
        /// The samples are 16-bit PCM, the only encoding the phone offers.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            int _sampleRate;
            int _channelCount = 1;

            public Builder SetSampleRate(int sampleRate)
            {
                _sampleRate = sampleRate;
                return this;
            }

            /// <summary>
            /// Stereo is two channels, any other mask one.
            /// </summary>
            public Builder SetChannelMask(ChannelOut channelMask)
            {
                _channelCount = channelMask == ChannelOut.Stereo ? 2 : 1;
                return this;
            }

            public Builder SetEncoding(Encoding encoding)
            {
                return this;
            }

            public AudioFormat Build()
            {
                return new AudioFormat(_sampleRate, _channelCount);
            }
        }
    }
}
