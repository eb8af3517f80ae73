/*
 * Pools SocketAsyncEventArgs objects for sending and receiving so that finished operations can be
 * reused instead of reallocated. A Create method dequeues a pooled instance or builds a new one
 * wired to the shared completion callback, then records it as in use. The matching Remove method
 * takes it out of that set and either requeues it or unhooks and disposes it. Dispose tears down
 * both queues and the in-use set, so instances handed out and never returned are released too.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

#pragma warning disable 1591
#pragma warning disable 67
#pragma warning disable 1573

namespace Ozeki.Network
{
    /// <summary>
    /// Manage SocketAsyncEventArg pool
    /// </summary>
    public class SocketEventArgsPool : IDisposable
    {
        private ConcurrentQueue<SocketAsyncEventArgs> _sendSocketEventArgsPool;
        private ConcurrentQueue<SocketAsyncEventArgs> _receiveSocketEventArgsPool;
        /// <summary>
        /// Instances handed out by a Create method and not yet passed back to a Remove method;
        /// Dispose walks this set so these are released as well.
        /// </summary>
        private ConcurrentHashSet<SocketAsyncEventArgs> _usedSocketEventArgs;
        private int _bufferSize;
        private int _maxSendSocketEventArgs;
        private int _maxReceiveSocketEventArgs;
        private EventHandler<SocketAsyncEventArgs> _callback;
        /// <summary>
        /// Length of the buffer a new send instance is built with; a larger payload gets a fresh
        /// buffer of its own length.
        /// </summary>
        private const int MaxUdpLen = 2000;

        /// <summary>
        /// Constructor for SocketEventArgsPool
        /// </summary>
        /// <param name="bufferSize">Size of buffer used at receive separate SocketEventArgs</param>
        /// <param name="maxSendSocketEventArgs">Maximum number of reusable send SocketEventArgs</param>
        /// <param name="maxReceiveSocketEventArgs">Maximum number of reusable receive SocketEventArgs</param>
        /// <param name="callback">Callback which called when send operation completed</param>
        public SocketEventArgsPool(
            EventHandler<SocketAsyncEventArgs> callback,
            int bufferSize = 8192,
            int maxSendSocketEventArgs = 100,
            int maxReceiveSocketEventArgs = 100)
        {
            _bufferSize = bufferSize;
            _maxSendSocketEventArgs = maxSendSocketEventArgs;
            _maxReceiveSocketEventArgs = maxReceiveSocketEventArgs;
            _callback = callback;
            this._sendSocketEventArgsPool = new ConcurrentQueue<SocketAsyncEventArgs>();
            this._receiveSocketEventArgsPool = new ConcurrentQueue<SocketAsyncEventArgs>();
            this._usedSocketEventArgs = new ConcurrentHashSet<SocketAsyncEventArgs>();
        }

        ~SocketEventArgsPool()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private int disposed = 0;

        private void Dispose(bool disposing)
        {
            // Interlocked.Exchange lets only the first call, from Dispose or the finalizer, do the
            // teardown; later calls see 1 and return at once.
            if (Interlocked.Exchange(ref this.disposed, 1) != 0)
            {
                return;
            }

            foreach (SocketAsyncEventArgs args in this._sendSocketEventArgsPool)
            {
                // Each instance is unhooked and disposed in its own try, so one failing item does
                // not stop the rest from being released.
                try
                {
                    args.Completed -= _callback;
                    args.Dispose();
                }
                catch { }
            }

            foreach (SocketAsyncEventArgs args in this._receiveSocketEventArgsPool)
            {
                try
                {
                    args.Completed -= _callback;
                    args.Dispose();
                }
                catch { }
            }

            foreach (var item in this._usedSocketEventArgs)
            {
                try
                {
                    item.Completed -= _callback;
                    item.Dispose();
                }
                catch { }
            } 

        }

        #endregion

        /// <summary>
        /// Creates a send new/restored SocketEventArgs with the buffer set
        /// </summary>
        /// <param name="data">Buffer data</param>
        /// <param name="endpoint">Remote endpoint</param>
        /// <returns>SocketEventArgs for sending</returns>
        public SocketAsyncEventArgs CreateSendSocketEventArgs(byte[] data, IPEndPoint endpoint)
        {
            SocketAsyncEventArgs args;

            // A reused instance keeps whatever buffer it last had, which may be larger than
            // MaxUdpLen after an oversized send.
            if (!this._sendSocketEventArgsPool.TryDequeue(out args))
            {
                args = new SocketAsyncEventArgs();
                args.SetBuffer(new byte[MaxUdpLen], 0, MaxUdpLen);
                args.Completed += _callback;
            }

            // For 1500 bytes the existing buffer is kept and its window set to offset 0, count
            // 1500; for 3000 bytes a new 3000-byte buffer replaces it, because the copy below
            // needs room for the whole payload.
            if (data.Length > MaxUdpLen)
            {
                args.SetBuffer(new byte[data.Length], 0, data.Length);
            }
            else
            {
                args.SetBuffer(0, data.Length);
            }

            Array.Copy(data, 0, args.Buffer, 0, data.Length);
            args.RemoteEndPoint = endpoint;

            this._usedSocketEventArgs.TryAdd(args);

            return args;
        }

        /// <summary>
        /// Creates a new/restored receive SocketEventArgs with the buffer set
        /// </summary>
        /// <param name="endPoint">Remote endpoint</param>
        /// <returns>SocketEventArgs for receiving</returns>
        public SocketAsyncEventArgs CreateReceiveSocketEventArgs(IPEndPoint endPoint)
        {
            SocketAsyncEventArgs args;

            if (!this._receiveSocketEventArgsPool.TryDequeue(out args))
            {
                args = new SocketAsyncEventArgs();
                // Only a newly built instance gets a buffer and the callback; a dequeued one keeps
                // its existing buffer and subscription, so the handler is not attached a second
                // time.
                args.SetBuffer(new byte[this._bufferSize], 0, this._bufferSize);
                args.Completed += _callback;
            }

            // The remote endpoint is overwritten on every call, so a recycled instance does not
            // carry the previous caller's endpoint.
            args.RemoteEndPoint = endPoint;

            this._usedSocketEventArgs.TryAdd(args);

            return args;
        }

        /// <summary>
        /// Remove send SocketEventArgs
        /// </summary>
        /// <param name="e">SocketEventArgs</param>
        /// <param name="forceRemove">ForceRemove SocketEventArg</param>
        public void RemoveSendSocketEventArgs(SocketAsyncEventArgs e, bool forceRemove = false)
        {
            // Removed from the in-use set first, so an instance disposed here is not disposed a
            // second time by Dispose.
            this._usedSocketEventArgs.TryRemove(e);

            if (this._sendSocketEventArgsPool != null)
            {
                // The instance is discarded rather than pooled when the pool already holds more
                // than the limit, when nothing was transferred, when the operation failed, or when
                // the caller forces it. The test is strictly greater, so with a limit of 100 and
                // 100 queued the instance is still enqueued, making 101.
                if ((this._sendSocketEventArgsPool.Count > this._maxSendSocketEventArgs 
                    || e.BytesTransferred == 0
                    || e.SocketError != SocketError.Success)
                    || forceRemove)
                {
                    try
                    {
                        e.Completed -= _callback;
                        e.Dispose();
                    }
                    catch (Exception ){}
                    return;
                }
                this._sendSocketEventArgsPool.Enqueue(e);
            }
        }

        /// <summary>
        /// Remove receive SocketEventArgs (with detach SocketEventArgs buffer from memory manager)
        /// </summary>
        /// <param name="e">SocketEventArgs</param>
        public void RemoveReceiveSocketEventArgs(SocketAsyncEventArgs e)
        {
            this._usedSocketEventArgs.TryRemove(e);

            // Same discard rules as the send path, without a force option: an over-full pool, a
            // zero-byte transfer or a socket error disposes the instance.
            if (this._receiveSocketEventArgsPool.Count > this._maxReceiveSocketEventArgs
                || e.BytesTransferred == 0 
                || e.SocketError != SocketError.Success)
            {
                try
                {
                    e.Completed -= _callback;
                    e.Dispose();
                }
                catch { }
                return;
            }
            else
            {
                // UserToken is cleared so the next caller that dequeues this instance does not see
                // the previous owner's state.
                e.UserToken = null;
                this._receiveSocketEventArgsPool.Enqueue(e);
            }
        }
    }
}
