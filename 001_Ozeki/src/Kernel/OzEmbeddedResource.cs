using System;
using System.IO;
using System.IO.Compression;

namespace Ozeki
{
    /// <summary>
    /// A file of the program's resources (built into an assembly, or in the Resources folder) as it
    /// is stored: gzip-compressed or plain.
    /// </summary>
    public class OzEmbeddedResource
    {
        readonly Func<Stream> _open;

        public string Name { get; }

        internal OzEmbeddedResource(string name, Func<Stream> open)
        {
            Name = name;
            _open = open;
        }

        /// <summary>
        /// The content as it is stored.
        /// </summary>
        public Stream GetStream()
        {
            return _open();
        }

        /// <summary>
        /// The content: unpacked when it is stored gzip-compressed, as stored otherwise.
        /// </summary>
        public byte[] Decompress()
        {
            byte[] data;
            using (var stream = GetStream())
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                data = copy.ToArray();
            }
            if (data.Length < 2 || data[0] != 0x1F || data[1] != 0x8B)
                return data;

            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
