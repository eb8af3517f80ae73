using System.Collections.Concurrent;
using System.Collections.Generic;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A dictionary class which contains <see cref="ITransport"/>s used in a <see cref="SIPGateway">SIP Gateway</see>. <see cref="ITransport"/>s can be added or removed from it. If a transport is removed, close it manually (call its close function).
    /// <para>The SIPTransportContainer objects are thread-safe.</para>
    /// </summary>
    public class SIPTransportContainer : ISIPTransportContainer, IContainerChecker
    {
        /// <summary>
        /// The transports container.
        /// </summary>
        private ConcurrentDictionary<TransportInfo, ITransport> _transports;

        /// <summary>
        /// Creates a new, empty <see cref="SIPTransportContainer"/>
        /// </summary>
        public SIPTransportContainer()
        {
            _transports = new ConcurrentDictionary<TransportInfo, ITransport>();
        }

        /// <summary>
        /// Adds an <see cref="ITransport"/> instance to the container. 
        /// </summary>
        /// <param name="key">Key of the transport (IP address, port number, SIP transportIP address, Port number, Connection protocol .</param>
        /// <param name="transport">Transport value.</param>
        /// <returns><c>true</c> if the element's key wasn't present and it was added; otherwise, <c>false</c>.</returns>
        public bool AddTransport(TransportInfo key, ITransport transport)
        {
            // An existing key is never overwritten; false means a transport with this key is
            // already stored.
            return _transports.TryAdd(key, transport);
        }

        /// <summary>
        /// Attempts to remove and return the transport from the container.
        /// </summary>
        /// <param name="key">Key of the transport (IP address, port number, SIP transportIP address, Port number, Connection protocol .</param>
        /// <param name="transport">The transport which was removed. Null if the transport wasn't in the container.</param>
        /// <returns><c>true</c> if the transport was found and removed; otherwise, <c>false</c> and <c>transport</c> is null.</returns>
        public bool RemoveTransport(TransportInfo key, out ITransport transport)
        {
            // Removing a transport does not close it; the caller owns closing the returned
            // instance.
            return _transports.TryRemove(key, out transport);
        }

        /// <summary>
        /// Returns the transport with the specified key.
        /// </summary>
        /// <param name="key">The <see cref="TransportInfo">transport key</see> of the transport to be found.</param>
        /// <returns>The transport with the specified key if found; otherwise, <c>null</c>.</returns>
        public ITransport GetTransport(TransportInfo key)
        {
            ITransport transport;
            _transports.TryGetValue(key, out transport);

            return transport;
        }

        /// <summary>
        /// Gets all the transpots in the container.
        /// </summary>
        /// <returns>All the transports within a container.</returns>
        public ICollection<ITransport> GetAllTransports()
        {
            // Returns a snapshot copy, so callers can iterate while transports are added or
            // removed.
            return new List<ITransport>(_transports.Values);
        }

        /// <summary>
        /// Deletes all elements in the container.
        /// This method doesn't close the transports.
        /// </summary>
        public void Clear()
        {
            // Dropped transports stay open; close them before clearing if they are still needed.
            _transports.Clear();
        }

        /// <summary>
        /// Checks if container is IsCleared or not
        /// </summary>
        /// <returns><c>true</c> if <see cref="IContainerChecker">IsCleared</see> otherwise  <c>false</c>.</returns>
        public bool IsCleared()
        {
            return _transports.Count == 0;
        }
    }
}
