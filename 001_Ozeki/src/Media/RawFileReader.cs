/*
 * Reads raw audio from a file or stream, taking the wave format from the caller instead of from
 * the data.
 */
using System.IO;

namespace Ozeki.Media
{
    public class RawFileReader : WaveFileStream
    {
        public RawFileReader(string path, WaveFormat format) :
            this(File.OpenRead(path), format)
        { }

        public RawFileReader(Stream stream, WaveFormat format)
            : base(stream)
        {
            this.Format = format;
        }
    }
}
