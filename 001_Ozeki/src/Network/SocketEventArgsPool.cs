using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Network {
    /// <summary>
    /// A pool class for storing SocketAsyncEventArgs objects. Mostly Send and Receive type objects.
    /// </summary>
    public class SocketEventArgsPool : IDisposable
    {
        private ConcurrentQueue<SocketAsyncEventArgs> _sendSocketEventArgsPool;
        private ConcurrentQueue<SocketAsyncEventArgs> _receiveSocketEventArgsPool;
        private ConcurrentHashSet<SocketAsyncEventArgs> _usedSocketEventArgs;

        private int _bufferSize;

        private int _maxSendSocketEventArgs;
        private int _maxReceiveSocketEventArgs;

        private EventHandler<SocketAsyncEventArgs> _callback;

        const int MaxUdpLen = 2000;

        public SocketEventArgsPool(EventHandler<SocketAsyncEventArgs> callback,int bufferSize = 8192, int maxSendSocketEventArgs = 100, int maxReceiveSocketEventArgs = 100)
        {
            _bufferSize = bufferSize;
            _maxSendSocketEventArgs = maxSendSocketEventArgs;
            _maxReceiveSocketEventArgs = maxReceiveSocketEventArgs;
            _callback = callback;
            

            _sendSocketEventArgsPool = new ConcurrentQueue<SocketAsyncEventArgs>();
            _receiveSocketEventArgsPool = new ConcurrentQueue<SocketAsyncEventArgs>();
            _usedSocketEventArgs= new ConcurrentHashSet<SocketAsyncEventArgs>();
        }

        ~SocketEventArgsPool()
        {
            Dispose(false);
        }

        private int disposed = 0;
        public void Dispose()
        {
           Dispose(true);
           GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (Interlocked.Exchange(ref disposed, 1) != 0)
            {
                return;
            }
            foreach(var sendElement in _sendSocketEventArgsPool)
            {
                try
                {
                    sendElement.Completed -= _callback;
                    sendElement.Dispose();
                }
                catch
                {

                }
            }

            foreach (var receiveElement in _receiveSocketEventArgsPool)
            {
                try
                {
                    receiveElement.Completed -= _callback;
                    receiveElement.Dispose();
                }
                catch
                {

                }
            }

            foreach (var usedElement in _usedSocketEventArgs)
            {
                try
                {
                    usedElement.Completed -= _callback;
                    usedElement.Dispose();
                }
                catch
                {

                }
            }
        }

        public SocketAsyncEventArgs CreateSendSocketEventArgs(byte[] data, IPEndPoint endpoint)
        {
            SocketAsyncEventArgs socketAsyncSendEvent;
            if (!_sendSocketEventArgsPool.TryDequeue(out socketAsyncSendEvent))
            { 
                socketAsyncSendEvent = new SocketAsyncEventArgs();
                socketAsyncSendEvent.SetBuffer(new byte[MaxUdpLen], 0, MaxUdpLen);
                socketAsyncSendEvent.Completed += _callback;
            }
            if (data.Length > MaxUdpLen)
            {
                 socketAsyncSendEvent.SetBuffer(new byte[data.Length], 0, data.Length);
            }
            else
            {
                 socketAsyncSendEvent.SetBuffer(0, data.Length);
            }
            Array.Copy(data, 0, socketAsyncSendEvent.Buffer, 0, data.Length);
#if NET5_0_OR_GREATER
            socketAsyncSendEvent.RemoteEndPoint = endpoint;
#else
            socketAsyncSendEvent.RemoteEndPoint = (EndPoint)endpoint;
#endif
            _usedSocketEventArgs.TryAdd(socketAsyncSendEvent);
            return socketAsyncSendEvent;
        }

        public SocketAsyncEventArgs CreateReceiveSocketEventArgs(IPEndPoint endPoint)
        {
            SocketAsyncEventArgs socketAsyncReceiveEvent;
            if (!_receiveSocketEventArgsPool.TryDequeue(out socketAsyncReceiveEvent))
            {
                socketAsyncReceiveEvent = new SocketAsyncEventArgs();
                socketAsyncReceiveEvent.SetBuffer(new byte[_bufferSize], 0, _bufferSize);
                socketAsyncReceiveEvent.Completed += _callback;
            }
#if NET5_0_OR_GREATER
            socketAsyncReceiveEvent.RemoteEndPoint = endPoint;
#else
            socketAsyncReceiveEvent.RemoteEndPoint = (EndPoint)endPoint;
#endif //NET5_0_OR_GREATER

            _usedSocketEventArgs.TryAdd(socketAsyncReceiveEvent);
            return socketAsyncReceiveEvent;
        }

        /// <summary>
        /// Returns a sent socket event to the pool, or disposes it
        /// </summary>
        public void RemoveSendSocketEventArgs(SocketAsyncEventArgs e, bool forceRemove = false)
        {
            _usedSocketEventArgs.TryRemove(e);
            if(_sendSocketEventArgsPool != null) {
                if (_sendSocketEventArgsPool.Count > _maxSendSocketEventArgs || e.BytesTransferred == 0 || e.SocketError != SocketError.Success || forceRemove)
                {
                    try {    
                        e.Completed -= _callback;
                        e.Dispose();
                    }
                    catch(System.Exception)
                    {
                    }
                    return;
                }
                _sendSocketEventArgsPool.Enqueue(e);          
            }     
        }

        /// <summary>
        /// Returns a received socket event to the pool, or disposes it
        /// </summary>
        public void RemoveReceiveSocketEventArgs(SocketAsyncEventArgs e)
        {
            _usedSocketEventArgs.TryRemove(e);
            if (_receiveSocketEventArgsPool.Count > _maxReceiveSocketEventArgs || e.BytesTransferred == 0 || e.SocketError != SocketError.Success)
            {
                try
                {
                    e.Completed -= _callback;
                    e.Dispose();
                }
                catch
                {
                }
                return;
            }
            e.UserToken = null;
            _receiveSocketEventArgsPool.Enqueue(e);
        }
    }
}
