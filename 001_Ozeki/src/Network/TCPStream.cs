using System.IO;

namespace Ozeki.Network
{
    /// <summary>
    /// Represents a TCP connection stream.
    /// </summary>
    public class TCPStream
    {
        private Stream _stream;
        private object _sync;

        /// <summary>
        /// Initializes a new instance of the <see cref="TCPStream"/> class.
        /// </summary>
        public TCPStream()
        {
            _stream = new MemoryStream();
            _sync = new object();
        }

        /// <summary>
        /// Reads the data
        /// </summary>
        public byte[] Read()
        {
            lock (_sync)
            {
                // Returns a copy of all buffered bytes from the start; the data itself is left in
                // place.
                var d = new byte[_stream.Length];
                _stream.Position = 0;
                _stream.Read(d, 0, d.Length);
                return d;
            }
        }

        /// <summary>
        /// Write the data
        /// </summary>
        public void Write(byte[] data)
        {
            lock (_sync)
            {
                _stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Discards the data before the given position.
        /// </summary>
        public void SetPosition(int position)
        {
            lock (_sync)
            {
                // Consuming everything starts a new empty stream instead of copying zero bytes.
                if (position == _stream.Length)
                {
                    _stream = new MemoryStream();
                    return;
                }
                // Copies the unconsumed tail into a new stream, e.g. length 100, position 70 keeps
                // 30 bytes.
                var d = new byte[_stream.Length - position];
                _stream.Position = position;
                _stream.Read(d, 0, d.Length);
                _stream.Close();
                _stream = new MemoryStream();
                _stream.Write(d, 0, d.Length);
            }
        }

        internal void Close()
        {
            lock (_sync)
            {
                // Later reads or writes on the closed stream throw.
                _stream.Close();
                _stream.Dispose();
            }
        }
    }
}
