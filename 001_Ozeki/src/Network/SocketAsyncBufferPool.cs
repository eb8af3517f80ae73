using System.Collections.Concurrent;
using System.Net.Sockets;

namespace Ozeki.Network
{
    /// <summary>
    /// This class represents a pool of buffers, that can be used with a Socket.
    /// </summary>
    public class SocketAsyncBufferPool
    {
        /// <summary>
        /// Creates a SocketAsyncBufferPool to read and send datagram packets (UDP)
        /// </summary>
        public SocketAsyncBufferPool(int bufferCount, int bufferSize)
        {
        }

        /// <summary>
        /// Sets a new buffer to the provided SocketAsyncEventArgs object.
        /// </summary>
        public void SetBuffer(SocketAsyncEventArgs args)
        {
            // The pool stores nothing: each call allocates a fresh 8192-byte buffer, and the
            // constructor arguments are ignored.
            args.SetBuffer(new byte[8192], 0, 8192);
        }

        /// <summary>
        /// Returns the buffer from SocketAsyncEventArgs object to the pool.
        /// </summary>
        public void FreeBuffer(SocketAsyncEventArgs args)
        {
        }
    }
}
