using System.IO;
using Ozeki.Media;

namespace Ozeki.Media
{
    /// <summary>
    /// RawStreamPlayback extends AudioStreamPlayback to provide simple methods for playing a RAW audio stream.
    /// </summary>
    public class RawStreamPlayback : AudioStreamPlayback
    {
        /// <summary>
        /// Initializes a RawStreamPlayback object with the specified file path and audio format.
        /// </summary>
        /// <param name="audioFilePath">File path of the RAW audio file which will be played.</param>
        /// <param name="format">Format specification for the RAW audio file.</param>
        public RawStreamPlayback(string audioFilePath, WaveFormat format)
            : this(File.OpenRead(audioFilePath), format)
        {

        }

        /// <summary>
        /// Initializes a RawStreamPlayback object with the specified audio stream and format.
        /// </summary>
        /// <param name="stream">The stream containing the RAW audio file which will be played.</param>
        /// <param name="format">Format specification for the RAW audio file.</param>
        public RawStreamPlayback(Stream stream, WaveFormat format)
            : base(format, 20)
        {
            // base(format, 20) has already set MediaFormat, which LoadReader reads. The reader
            // becomes the stream directly, with no caching or looping.
            Stream = LoadReader(stream);
        }

        protected override WaveFileStream LoadReader(Stream stream)
        {
            // The raw reader takes its format back from MediaFormat, so it matches the buffer size
            // computed in the base constructor.
            return new RawFileReader(stream, WaveFormatEx.AsWaveFormat(MediaFormat));
        }
    }
}
