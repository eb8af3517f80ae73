namespace Ozeki.Media
{
    /// <summary>
    /// PCM format of a wave device or file: sample rate in Hz, bits per sample and channels, as
    /// the WAVEFORMATEX header holds them. CbSize is the size of extra format bytes. The default
    /// is 8000 Hz, 16-bit mono.
    /// </summary>
    public class WaveFormat
    {
        public int SampleRate { get; private set; }

        public short BitsPerSample { get; private set; }

        public short Channels { get; private set; }

        public short CbSize { get; set; }

        public WaveFormat()
            : this(8000, 16, 1)
        {
        }

        public WaveFormat(int sampleRate, int bitsPerSample, int channels)
        {
            SampleRate = sampleRate;
            BitsPerSample = (short)bitsPerSample;
            Channels = (short)channels;
        }

        public override bool Equals(object obj)
        {
            var other = obj as WaveFormat;
            return other != null && SampleRate == other.SampleRate && BitsPerSample == other.BitsPerSample && Channels == other.Channels;
        }

        public override int GetHashCode()
        {
            return (SampleRate * 31 + BitsPerSample) * 31 + Channels;
        }

        /// <summary>
        /// For example "8000 Hz 16 bit 1 ch".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} Hz {1} bit {2} ch", SampleRate, BitsPerSample, Channels);
        }
    }
}
