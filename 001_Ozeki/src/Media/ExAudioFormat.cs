namespace Ozeki.Media
{
    /// <summary>
    /// Figures about audio formats.
    /// </summary>
    public static class ExAudioFormat
    {
        /// <summary>
        /// Bits per second: the codec's bitrate when the format names one, otherwise that of the
        /// PCM data (sample rate × bits × channels, e.g. 128000 for 8000 Hz 16-bit mono).
        /// </summary>
        public static int GetAudioCodecBitrate(AudioFormat format)
        {
            if (format.Bitrate != 0)
                return format.Bitrate;
            return format.SampleRate * format.BitRate * format.Channels;
        }
    }
}
