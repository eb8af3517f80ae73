/*
 * Base for transport factories that hands out local ports from a configured range in round-robin
 * order and sets up shared pools for asynchronous socket work. The constructor stores the address
 * and range, then fills an object pool with 500 SocketAsyncEventArgs and creates a buffer pool.
 * Subclasses use these pools and call NextPort when they create transports. The container
 * elsewhere in the document registers each factory under its address, transport type and share
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Network
{
    public abstract class BaseTransportFactory : ITransportFactory
    {
        protected SocketAsyncBufferPool BufferManager;
        protected ObjectPool<SocketAsyncEventArgs> SocketAsyncEventArgsPool;
        private int nextPort;
        private int portRangeMinimumValue;
        public abstract IEnumerable<int> ReservedPorts { get; }
        public abstract TransportType TransportType { get; }
        public abstract ITransport CreateTransport(bool evenPort);
        public abstract ITransport CreateTransport(int localPort);
        public abstract bool ListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback);
        public abstract UnsubscribePortResult UnsubscribeListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback);
        public abstract void Remove(ITransport transport);
        public abstract void Close();

        protected BaseTransportFactory(string localAddress, int portRangeMinimum, int portRangeMaximum)
        {
            LocalAddress = localAddress;
            MinPort = portRangeMinimum;
            MaxPort = portRangeMaximum;

            // The pool is filled up front with 500 reusable argument objects so later operations
            // can take them from the pool instead of allocating.
            SocketAsyncEventArgsPool = new ObjectPool<SocketAsyncEventArgs>(null);
            for (int i = 0; i < 500; i++)
            {
                SocketAsyncEventArgsPool.ReleaseReusable(new SocketAsyncEventArgs());
            }

            BufferManager = new SocketAsyncBufferPool(100, 8192);
        }

        public int MinPort
        {
            get
            {
                return portRangeMinimumValue;
            }
            set
            {
                // Raising the minimum above the current cursor moves the cursor up so later ports
                // stay in range, while lowering it leaves the cursor alone. The constructor's
                // first set moves the cursor from 0 to the minimum.
                portRangeMinimumValue = value;
                if (portRangeMinimumValue > nextPort)
                    nextPort = portRangeMinimumValue;
            }
        }

        public int MaxPort { get; set; }

        public string LocalAddress { get; set; }

        /// <summary>
        /// Advances the shared cursor by one and wraps to MinPort once it reaches MaxPort, so with
        /// range 10000–10003 successive calls return 10001, 10002, 10003, 10000. When evenPort is
        /// true, an odd result makes it recurse for the next port. counter tracks attempts, and if
        /// the sixth attempt is still odd it returns 0 instead of a port.
        /// </summary>
        protected int NextPort(bool evenPort, int counter = 0)
        {
            if (nextPort >= MaxPort)
            {
                // At the top of the range the cursor jumps back to the minimum rather than
                // stepping past MaxPort.
                Interlocked.Exchange(ref nextPort, MinPort);
            }
            else
            {
                Interlocked.Increment(ref nextPort);
            }

            if(evenPort)
            {
                Interlocked.Increment(ref counter);

                if(nextPort % 2 != 0)
                {
                    if (counter == 6)
                        return 0;

                    return NextPort(true, counter);
                }
            }

            return nextPort;
        }

        public override string ToString()
        {
            return "BaseTransportFactory. Local address: " + LocalAddress + 
                " Port range: " + 
                MinPort.ToString() + "-" + 
                MaxPort.ToString() + 
                ". Next port: " + nextPort.ToString();
        }
    }
}
