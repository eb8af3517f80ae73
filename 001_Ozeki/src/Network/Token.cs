using System;
using Ozeki.Common;
using System.Net.Sockets;
using System.Threading;

namespace Ozeki.Network {
    /// <summary>
    /// A token class that stores helpers.
    /// </summary>
    internal class Token
    {

        private int transportsNumber = 0;
        private int invalidated = 0;

        /// <summary>
        /// Gets the underlying TCP listener.
        /// </summary>
        public TcpListener TcpListener { get; private set; }

        public Socket? Socket { get; set; }

        public SocketAsyncEventArgs? SocketAsyncEventArgs { get; set; }

        /// <summary>
        /// Gets or sets the callback.
        /// </summary>
        /// <value>The callback.</value>
        public EventHandler<GenericEventArgs<ITransport>>? Callback { get; set; }

        public Token()
        {
        }

        public Token(TcpListener tcpListener, EventHandler<GenericEventArgs<ITransport>> callback)
        {
            TcpListener = tcpListener;
            Callback = callback;
        }

        public Token(Socket socket, SocketAsyncEventArgs socketAsyncEventArgs)
        {
            Socket = socket;
            SocketAsyncEventArgs = socketAsyncEventArgs;
        }

        public Token(Socket socket, EventHandler<GenericEventArgs<ITransport>> callback, SocketAsyncEventArgs socketAsyncEventArgs)
        {
            Socket = socket;
            Callback = callback;
            SocketAsyncEventArgs = socketAsyncEventArgs;
        }
        /// <summary>
        /// A thread-safe variable storing the number of transports created using this token
        /// </summary>
        public int TransportsNumber => transportsNumber;

        /// <summary>
        /// Increment the number of transports created using this token
        /// </summary>
        /// <returns>The new number of transports</returns>
        public int IncrementTransportsNumber()
        {
            return Interlocked.Increment(ref transportsNumber);
        }

        /// <summary>
        /// Decrement the number of transports created using this token
        /// </summary>
        /// <returns>The new number of transports</returns>
        public int DecrementTransportsNumber()
        {
            return Interlocked.Decrement(ref transportsNumber);
        }
        public void Invalidate()
        {
            Interlocked.Exchange(ref invalidated, 1);
        }

        public bool IsInvalid => invalidated == 1;
    }
}
