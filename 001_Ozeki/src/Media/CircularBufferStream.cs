using System;
using System.IO;

namespace Ozeki.Media
{
    /// <summary>
    /// A first-in first-out byte ring of fixed capacity. Write adds bytes, dropping the oldest
    /// when full; Read takes the oldest bytes and returns how many it could give.
    /// </summary>
    public class CircularBufferStream : Stream
    {
        private readonly byte[] _buffer;
        private int _start;
        private int _count;

        public CircularBufferStream(int capacity)
        {
            _buffer = new byte[capacity];
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = Math.Min(count, _count);
            for (int i = 0; i < read; i++)
                buffer[offset + i] = _buffer[(_start + i) % _buffer.Length];
            _start = (_start + read) % _buffer.Length;
            _count -= read;
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                _buffer[(_start + _count) % _buffer.Length] = buffer[offset + i];
                if (_count < _buffer.Length)
                    _count++;
                else
                    _start = (_start + 1) % _buffer.Length;
            }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        /// <summary>
        /// Bytes waiting to be read.
        /// </summary>
        public override long Length
        {
            get { return _count; }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
