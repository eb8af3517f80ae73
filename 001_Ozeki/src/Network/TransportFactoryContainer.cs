/*
 * Registry of transport factories keyed by local address, transport type and share mode, backed by
 * a concurrent dictionary. Callers register a factory with TryAddFactory, then create or remove
 * transports by looking up the factory with the same three values. A missing factory gives null or
 * does nothing rather than throwing. Removing a factory also closes it, and Reset closes every
 * factory and starts again with an empty dictionary.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Ozeki.Network
{
    public class TransportFactoryContainer : ITransportFactoryContainer
    {
        private ConcurrentDictionary<TransportAddressKey, ITransportFactory> _collection;

        /// <summary>
        /// The factory picks any free port, with evenPort set to false. The method returns null
        /// when no factory matches the address, protocol and mode.
        /// </summary>
        public ITransport CreateTransport(string localAddress, TransportType protocol, TransportShareMode mode = TransportShareMode.Exclusive)
        {
            var transportFactory = TryGetFactory(localAddress, protocol, mode);
            if (transportFactory == null)
            {
                return null;
            }
            return transportFactory.CreateTransport(false);
        }

        public ITransport CreateTransport(string localAddress, int port, TransportType protocol,
            TransportShareMode mode)
        {
            var transportFactory = TryGetFactory(localAddress, protocol, mode);
            if (transportFactory == null)
            {
                return null;
            }
            // A port of zero or less means "any", so the factory picks the next port from its
            // range.
            if (port > 0)
            {
                return transportFactory.CreateTransport(port);
            }
            return transportFactory.CreateTransport(false);
        }

        /// <summary>
        /// The transport carries no share mode, so removal is tried on both the exclusive and the
        /// shared factory for its address and protocol, and a missing one is skipped.
        /// </summary>
        public void RemoveTransport(ITransport transport)
        {
            RemoveTransport(transport, TransportShareMode.Exclusive);
            RemoveTransport(transport, TransportShareMode.Shared);
        }

        private void RemoveTransport(ITransport transport, TransportShareMode shareMode)
        {
            var factory = TryGetFactory(transport.LocalAddress, transport.Protocol, shareMode);
            if (factory == null)
                return;

            factory.Remove(transport);
        }

        public TransportFactoryContainer()
        {
            _collection = new ConcurrentDictionary<TransportAddressKey, ITransportFactory>();
        }

        /// <summary>
        /// The key uses the factory's own address and type. If a factory is already registered
        /// under that key, this returns false and leaves the existing one in place.
        /// </summary>
        public bool TryAddFactory(ITransportFactory transportFactory, TransportShareMode shareMode)
        {
            var key = new TransportAddressKey(transportFactory.LocalAddress, transportFactory.TransportType, shareMode);
            return _collection.TryAdd(key, transportFactory);
        }

        public bool TryRemoveFactory(string localAddress, TransportType transportType)
        {
            // The non-short-circuit | makes sure both modes are always tried, and the result is
            // true if either removal succeeded.
            return
            TryRemoveFactory(localAddress, transportType, TransportShareMode.Exclusive) |
            TryRemoveFactory(localAddress, transportType, TransportShareMode.Shared);
        }

        public bool TryRemoveFactory(string localAddress, TransportType transportType, TransportShareMode mode)
        {
            // A factory on the IPv4 loopback address is never removed or closed through this
            // method.
            if (localAddress == IPAddress.Loopback.ToString())
                return false;

            var key = new TransportAddressKey(localAddress, transportType, mode);

            ITransportFactory transportFactory;

            if (_collection.TryRemove(key, out transportFactory))
            {
                // The factory is closed only after it has left the dictionary, so lookups no
                // longer return it.
                transportFactory.Close();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a new list of the factories of one type across all addresses and modes.
        /// </summary>
        public IEnumerable<ITransportFactory> TryGetFactories(TransportType transportType)
        {
            var list = new List<ITransportFactory>();

            foreach (var pair in _collection)
            {
                if (pair.Key.TransportType == transportType)
                {
                    list.Add(pair.Value);
                }
            }

            return list;
        }

        public IEnumerable<ITransportFactory> GetAll()
        {
            return _collection.Values;
        }

        /// <summary>
        /// Exclusive is the default mode, and the method returns null on a miss.
        /// </summary>
        public ITransportFactory TryGetFactory(string localAddress, TransportType transportType, TransportShareMode mode = TransportShareMode.Exclusive)
        {
            var key = new TransportAddressKey(localAddress, transportType, mode);
            ITransportFactory transportFactory;
            _collection.TryGetValue(key, out transportFactory);

            return transportFactory;
        }

        public bool ContainsFactory(string localAddress, TransportType transportType, TransportShareMode mode)
        {
            var key = new TransportAddressKey(localAddress, transportType, mode);
            return _collection.ContainsKey(key);
        }

        public ICollection<TransportAddressKey> Keys
        {
            get { return _collection.Keys; }
        }

        /// <summary>
        /// Lists each distinct address in key order, so an address registered for several types or
        /// modes appears only once.
        /// </summary>
        public List<string> GetLocalAddresses()
        {
            var items = new List<string>();
            foreach (var key in _collection.Keys)
            {
                if (!items.Contains(key.LocalAddress))
                {
                    items.Add(key.LocalAddress);
                }
            }

            return items;
        }

        /// <summary>
        /// Closes the factories first, then replaces the dictionary instead of clearing it. Unlike
        /// TryRemoveFactory, this also closes any loopback factory.
        /// </summary>
        public void Reset()
        {
            foreach (var transportFactory in _collection.Values)
            {
                transportFactory.Close();
            }
            _collection = new ConcurrentDictionary<TransportAddressKey, ITransportFactory>();
        }
    }
}
