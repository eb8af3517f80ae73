namespace Ozeki.Media
{
    /// <summary>
    /// Convertes audio data to desired format.
    /// </summary>
    public static class Converters
    {
        /// <summary>
        /// Converts signed byte data to unsigned.
        /// </summary>
        /// <param name="data">Signed, big endian, 16-bit audio data (PCM16).</param>
        /// <returns>Returns unsigned, big endian, 16-bit audio data (PCM16).</returns>
        public static byte[] ConvertSignedUnsigned(this byte[] data)
        {
            byte[] outdata = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Each byte is shifted on its own with byte wrap-around: 0 becomes 128, 128
                // becomes 0, and 255 becomes 127. Null data throws.
                outdata[i] = (byte)(data[i] - 128);
            }
            return outdata;
        }
    }
}
