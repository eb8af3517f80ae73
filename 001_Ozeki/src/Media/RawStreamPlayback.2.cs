/*
 * Plays raw audio samples from a file or stream by wrapping the stream in a RawFileReader that
 * uses the given format, sent in 20 ms packets.
 */
using System.IO;

namespace Ozeki.Media
{
    public class RawStreamPlayback : AudioStreamPlayback
    {
        public RawStreamPlayback(string audioFilePath, WaveFormat format)
            : this(File.OpenRead(audioFilePath), format)
        {
        }

        public RawStreamPlayback(Stream stream, WaveFormat format)
            : base(format, 20)
        {
            Stream = LoadReader(stream);
        }

        /// <summary>
        /// Creates a raw file reader
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        protected override WaveFileStream LoadReader(Stream stream)
        {
            // The reader decodes using MediaFormat converted back to a WaveFormat.
            return new RawFileReader(stream, MediaFormat.AsWaveFormat());
        }
    }
}
