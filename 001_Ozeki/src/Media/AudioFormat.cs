namespace Ozeki.Media
{
    /// <summary>
    /// Format of audio frames: sample rate (Hz), channels, bits per sample (BitRate), frame
    /// length in milliseconds (PacketizationTime) and encoding. Bitrate and Conf describe the
    /// codec of encoded audio. The default is 8000 Hz mono 16-bit PCM in 20 ms frames.
    /// </summary>
    public class AudioFormat
    {
        public int SampleRate { get; private set; }

        public int Channels { get; private set; }

        public int BitRate { get; private set; }

        public int PacketizationTime { get; private set; }

        public AudioType AudioCodecType { get; private set; }

        /// <summary>
        /// Bits per second of the codec; 0 if unknown.
        /// </summary>
        public int Bitrate { get; private set; }

        /// <summary>
        /// Codec configuration string (MPEG4 audio), or empty.
        /// </summary>
        public string Conf { get; private set; }

        public AudioFormat(int rate = 8000, int channelCount = 1, int bitRate = 16, int packetizationTime = 20, AudioType audioType = AudioType.L16_LE_mono, int codecBitrate = 0, string conf = "")
        {
            SampleRate = rate;
            Channels = channelCount;
            BitRate = bitRate;
            PacketizationTime = packetizationTime;
            AudioCodecType = audioType;
            Bitrate = codecBitrate;
            Conf = conf;
        }

        public AudioFormat(int rate, int channelCount, int bitRate, AudioType audioType)
            : this(rate, channelCount, bitRate, 20, audioType)
        {
        }

        /// <summary>
        /// Bytes of one frame of PCM in this format; for 8000 Hz, mono, 16 bits and 20 ms this is
        /// 320.
        /// </summary>
        public int GetByteSize()
        {
            return SampleRate / 1000 * PacketizationTime * Channels * BitRate / 8;
        }

        public override bool Equals(object obj)
        {
            var other = obj as AudioFormat;
            if (other == null)
                return false;
            return SampleRate == other.SampleRate && Channels == other.Channels && BitRate == other.BitRate
                && PacketizationTime == other.PacketizationTime && AudioCodecType == other.AudioCodecType;
        }

        public override int GetHashCode()
        {
            return (((SampleRate * 31 + Channels) * 31 + BitRate) * 31 + PacketizationTime) * 31 + (int)AudioCodecType;
        }

        /// <summary>
        /// For example "L16_LE_mono 8000 Hz 1 ch 16 bit 20 ms".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} Hz {2} ch {3} bit {4} ms", AudioCodecType, SampleRate, Channels, BitRate, PacketizationTime);
        }
    }
}
