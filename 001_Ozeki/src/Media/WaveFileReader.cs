using System;
using System.IO;
using System.Text;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Reads a RIFF/WAVE file of PCM audio. The header is parsed on construction; afterwards the
    /// stream shows only the samples of the data chunk, so position 0 is the first sample.
    /// </summary>
    public class WaveFileReader : WaveFileStream
    {
        private readonly long _dataOffset;
        private readonly long _dataLength;

        public WaveFileReader(string path)
            : this(File.OpenRead(path))
        {
        }

        /// <summary>
        /// Throws a MediaException (through ExceptionHelper) if the stream holds no RIFF/WAVE header, no fmt chunk or no
        /// data chunk.
        /// </summary>
        public WaveFileReader(Stream stream)
            : base(stream)
        {
            var reader = new BinaryReader(stream, Encoding.ASCII, true);
            if (ReadTag(reader) != "RIFF")
                throw InvalidFormat();
            reader.ReadInt32();
            if (ReadTag(reader) != "WAVE")
                throw InvalidFormat();

            WaveFormat format = null;
            while (stream.Position + 8 <= stream.Length)
            {
                string chunkId = ReadTag(reader);
                long chunkSize = reader.ReadUInt32();
                long chunkStart = stream.Position;
                if (chunkId == "fmt ")
                {
                    reader.ReadInt16();
                    int channels = reader.ReadInt16();
                    int sampleRate = reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadInt16();
                    int bitsPerSample = reader.ReadInt16();
                    format = new WaveFormat(sampleRate, bitsPerSample, channels);
                }
                else if (chunkId == "data")
                {
                    if (format == null)
                        break;
                    Format = format;
                    _dataOffset = chunkStart;
                    // A length running past the end (a header never finished) is cut to the file.
                    _dataLength = Math.Min(chunkSize, stream.Length - chunkStart);
                    stream.Position = _dataOffset;
                    return;
                }
                // Chunks are padded to an even size.
                stream.Position = chunkStart + chunkSize + (chunkSize % 2);
            }
            throw InvalidFormat();
        }

        private static string ReadTag(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }

        private static Exception InvalidFormat()
        {
            ExceptionHelper.ThrowMediaException(MediaExceptions.WaveFormatInvalidFileFormat);
            return new InvalidDataException();
        }

        public override long Length
        {
            get { return _dataLength; }
        }

        public override long Position
        {
            get { return Stream.Position - _dataOffset; }
            set { Stream.Position = _dataOffset + value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            long left = _dataLength - Position;
            if (left <= 0)
                return 0;
            return Stream.Read(buffer, offset, (int)Math.Min(count, left));
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    Position = offset;
                    break;
                case SeekOrigin.Current:
                    Position += offset;
                    break;
                case SeekOrigin.End:
                    Position = _dataLength + offset;
                    break;
            }
            return Position;
        }

        public override bool CanWrite
        {
            get { return false; }
        }
    }
}
