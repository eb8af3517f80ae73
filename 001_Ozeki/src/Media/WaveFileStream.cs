using System.IO;

namespace Ozeki.Media
{
    /// <summary>
    /// Base class for constructing .wav file writers/readers.
    /// </summary>
    public abstract class WaveFileStream : Stream
    {
        /// <summary>
        /// Every member forwards to this stream, which the wrapper owns and closes on Close.
        /// </summary>
        protected Stream Stream;

        /// <summary>
        /// Recording format.
        /// </summary>
        public WaveFormat Format { get; protected set; }

        /// <summary>
        /// No null check is made. With a null stream, every member except Close throws.
        /// </summary>
        protected WaveFileStream(Stream stream)
        {
            this.Stream = stream;
        }

        /// <summary>
        /// Gets a value indicating whether the underlying stream supports reading.
        /// </summary>
        public override bool CanRead
        {
            get { return Stream.CanRead; }
        }

        /// <summary>
        /// Gets a value indicating whether the underlying stream supports seeking.
        /// </summary>
        public override bool CanSeek
        {
            get { return Stream.CanSeek; }
        }

        /// <summary>
        /// Gets a value indicating whether the underlying stream supports writing.
        /// </summary>
        public override bool CanWrite
        {
            get { return Stream.CanWrite; }
        }

        /// <summary>
        /// Closing the stream object.
        /// </summary>
        public override void Close()
        {
            // A subclass that writes a header has to do so before calling this, because the
            // underlying stream is closed here.
            if (Stream != null)
                Stream.Close();
            // Stream.Close calls Dispose(true), so this object is disposed after the inner stream.
            base.Close();
        }

        /// <summary>
        /// Clears all buffers for the current stream and causes any buffered data to be written to the underlying device.
        /// </summary>
        public override void Flush()
        {
            Stream.Flush();
        }

        /// <summary>
        /// Getting the length in bytes of the stream.
        /// </summary>
        public override long Length
        {
            get { return Stream.Length; }
        }

        /// <summary>
        /// Getting or setting the position in a stream for reads or writes.
        /// </summary>
        public override long Position
        {
            get
            {
                return Stream.Position;
            }
            set
            {
                // Moving the position moves the underlying stream, which is shared with any header
                // writer.
                Stream.Position = value;
            }
        }

        /// <summary>
        /// Reads a specific number of bytes from the current .wav stream into a byte array and advances the read position in the stream by the number of bytes read.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return Stream.Read(buffer, offset, count);
        }

        /// <summary>
        /// Sets the position within the underlying stream.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return Stream.Seek(offset, origin);
        }

        /// <summary>
        /// Sets the length of the underlying stream.
        /// </summary>
        public override void SetLength(long value)
        {
            Stream.SetLength(value);
        }

        /// <summary>
        /// Writes a sequence of bytes to a .wav stream.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            Stream.Write(buffer, offset, count);
        }
    }
}
