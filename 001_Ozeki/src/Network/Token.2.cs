/*
 * Carries state for a socket or listener operation: a TcpListener or Socket, an optional callback
 * that receives created transports, and a SocketAsyncEventArgs. It also keeps a thread-safe count
 * of transports and a one-way invalidation flag that callers can check through IsInvalid.
 */
using Ozeki.Common;
using System.Net.Sockets;
using System.Threading;

#pragma warning disable 1591
#pragma warning disable 67
#pragma warning disable 1573

namespace Ozeki.Network
{
    internal class Token
    {
        public Token()
        {

        }

        public Token(TcpListener tcpListener, System.EventHandler<GenericEventArgs<ITransport>> callback)
        {
            this.TcpListener = tcpListener;
            this.Callback = callback;
        }

        public Token(Socket socket, SocketAsyncEventArgs socketAsyncEventArgs)
        {
            this.Socket = socket;
            this.SocketAsyncEventArgs = socketAsyncEventArgs;
        }

        public Token(Socket socket, System.EventHandler<GenericEventArgs<ITransport>> callback, SocketAsyncEventArgs socketAsyncEventArgs)
        {
            this.Socket = socket;
            this.Callback = callback;
            this.SocketAsyncEventArgs = socketAsyncEventArgs;
        }

        public TcpListener TcpListener { get; private set; }
        public Socket Socket { get; set; }
        public SocketAsyncEventArgs SocketAsyncEventArgs { get; set; }

        public System.EventHandler<GenericEventArgs<ITransport>> Callback { get; set; }

        private int transportsNumber = 0;
        private int invalidated = 0;

        public int TransportsNumber
        {
            get
            {
                return this.transportsNumber;
            }
        }

        /// <summary>
        /// Returns the value after the atomic change, so callers can act on the count they produced
        /// without a separate read.
        /// </summary>
        public int IncrementTransportsNumber()
        {
            return Interlocked.Increment(ref this.transportsNumber);
        }

        public int DecrementTransportsNumber()
        {
            return Interlocked.Decrement(ref this.transportsNumber);
        }

        /// <summary>
        /// Invalidation is one-way: nothing here resets the flag to 0.
        /// </summary>
        public void Invalidate()
        {
            Interlocked.Exchange(ref this.invalidated, 1);
        }

        public bool IsInvalid
        {
            get
            {
                // A plain read of the flag; it reports true once Invalidate has run.
                return this.invalidated == 1;
            }
        }

    }
}
