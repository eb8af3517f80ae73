namespace Ozeki.Media
{
    /// <summary>
    /// Copies samples (doesn't change the data).
    /// </summary>
    public class NoConverter : IAudioDataConverter
    {
        /// <summary>
        /// NoConverter constructor.
        /// </summary>
        /// <param name="inputFormat">Signed, big endian, 16-bit audio data at 512 bytes / 32 ms frame size (PCM16).</param>
        /// <param name="outputFormat">Signed, big endian, 16-bit audio data at 512 bytes / 32 ms frame size (PCM16).</param>
        public NoConverter(WaveFormat inputFormat, WaveFormat outputFormat)
        {
            // The formats are stored as given; nothing checks that input and output match.
            InputFormat = inputFormat;
            OutputFormat = outputFormat;
        }
        /// <summary>
        /// Returns the same audio data without any change, that was input.
        /// </summary>
        /// <param name="data">Signed, big endian, 16-bit audio data (PCM16).</param>
        /// <returns>Returns signed, big endian, 16-bit audio data (PCM16).</returns>
        public byte[] Convert(byte[] data)
        {
            // Returns the same array instance, so changes a caller makes to the output also change
            // the input.
            return data;
        }

        /// <summary>
        /// Declares type of AudioDataConverter.
        /// </summary>
        public AudioConverterType Type { get { return AudioConverterType.No; } }

        /// <summary>
        /// Readonly input for declares format for input.
        /// </summary>
        public WaveFormat InputFormat
        {
            get;
            private set;
        }

        /// <summary>
        /// Readonly output for declares format for output.
        /// </summary>
        public WaveFormat OutputFormat { get; private set; }

        /// <summary>
        /// Tells whether the converter is disposed or not.
        /// </summary>
        public bool Disposed { get; private set; }

        /// <summary>
        /// Gets rid of the converter.
        /// </summary>
        public void Dispose()
        {
            // Only sets the flag. Convert keeps working after Dispose.
            Disposed = true;
        }
    }
}
