using System.Collections.Concurrent;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// The ports listened on, grouped by local address and transport type. The share mode of the
    /// keys is not kept apart: every key uses Exclusive.
    /// </summary>
    public class ListenPortContainer
    {
        public ConcurrentDictionary<TransportAddressKey, ConcurrentHashSet<int>> Collection { get; private set; }

        public ListenPortContainer()
        {
            Collection = new ConcurrentDictionary<TransportAddressKey, ConcurrentHashSet<int>>();
        }

        /// <summary>
        /// False if the port is already recorded.
        /// </summary>
        public bool TryAddPort(string localAddress, int port, TransportType transportType)
        {
            var ports = Collection.GetOrAdd(CreateKey(localAddress, transportType), k => new ConcurrentHashSet<int>());
            return ports.TryAdd(port);
        }

        /// <summary>
        /// False if the port was not recorded.
        /// </summary>
        public bool TryRemovePort(string localAddress, int port, TransportType transportType)
        {
            ConcurrentHashSet<int> ports;
            if (!Collection.TryGetValue(CreateKey(localAddress, transportType), out ports))
                return false;
            return ports.TryRemove(port);
        }

        /// <summary>
        /// The recorded ports of the address and type; empty if none.
        /// </summary>
        public IEnumerable<int> TryGetListenPorts(string localAddress, TransportType transportType)
        {
            ConcurrentHashSet<int> ports;
            if (!Collection.TryGetValue(CreateKey(localAddress, transportType), out ports))
                return new int[0];
            return ports;
        }

        private static TransportAddressKey CreateKey(string localAddress, TransportType transportType)
        {
            return new TransportAddressKey(localAddress, transportType, TransportShareMode.Exclusive);
        }
    }
}
