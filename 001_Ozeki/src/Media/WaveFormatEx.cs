namespace Ozeki.Media
{
    /// <summary>
    /// Conversions between wave formats and the audio formats of the media chain.
    /// </summary>
    public static class WaveFormatEx
    {
        /// <summary>
        /// The PCM audio format of the wave format with the given frame length in milliseconds.
        /// </summary>
        public static AudioFormat AsVoIPMediaFormat(this WaveFormat format, int packetizationTime)
        {
            var audioType = format.Channels > 1 ? AudioType.L16_LE_multi : AudioType.L16_LE_mono;
            return new AudioFormat(format.SampleRate, format.Channels, format.BitsPerSample, packetizationTime, audioType);
        }

        public static WaveFormat AsWaveFormat(this AudioFormat format)
        {
            return new WaveFormat(format.SampleRate, format.BitRate, format.Channels);
        }

        /// <summary>
        /// The wave format of one WAVE_FORMAT_* flag; for example WAVE_FORMAT_48S16 gives
        /// 48000 Hz, 16-bit stereo. A value that is not a single flag gives the default format.
        /// </summary>
        public static WaveFormat AsWaveFormat(this SupportedWaveFormat format)
        {
            int index = 0;
            uint value = (uint)format;
            if (value == 0 || (value & (value - 1)) != 0)
                return new WaveFormat();
            while ((value >>= 1) != 0)
                index++;
            int[] rates = { 11025, 22050, 44100, 48000, 96000 };
            int rate = rates[index / 4];
            int channels = (index % 2) == 0 ? 1 : 2;
            int bits = (index % 4) < 2 ? 8 : 16;
            return new WaveFormat(rate, bits, channels);
        }
    }
}
