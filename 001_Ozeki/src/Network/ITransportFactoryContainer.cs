using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Ozeki.Network
{
    /// <summary>
    /// This is a registry of transport factories keyed by local address, transport type and share
    /// mode. The same address and type can be held once as Exclusive and once as Shared, and these
    /// are separate entries. TryGetFactory and CreateTransport default to Exclusive, so a factory
    /// added only as Shared is reached only when TransportShareMode.Shared is passed.
    /// </summary>
    public interface ITransportFactoryContainer
    {
        /// <summary>
        /// Adds transport factory to the system.
        /// Port and address of the factory must be unique.
        /// Method is thread safe.
        /// </summary>
        /// <param name="transportFactory">Factory to add</param>
        /// <param name="mode"></param>
        /// <returns>True if transport added successfully, false otherwise (i.e. same port is already added)</returns>
        bool TryAddFactory(ITransportFactory transportFactory, TransportShareMode mode);

        /// <summary>
        /// Tries to remove factory whilst runtime
        /// </summary>
        /// <param name="localAddress">Local address of the factory</param>
        /// <param name="transportType">Factory type</param>
        /// <param name="mode"></param>
        /// <returns>True if removed successfully, false if given local address and type is not found</returns>
        bool TryRemoveFactory(string localAddress, TransportType transportType, TransportShareMode mode);

        /// <summary>
        /// Tries to remove factory whilst runtime
        /// </summary>
        /// <param name="localAddress">Local address of the factory</param>
        /// <param name="transportType">Factory type</param>
        /// <returns>True if removed successfully, false if given local address and type is not found</returns>
        bool TryRemoveFactory(string localAddress, TransportType transportType);

        /// <summary>
        /// Gets all transport factories with matching transport type.
        /// </summary>
        IEnumerable<ITransportFactory> TryGetFactories(TransportType transportType);

        /// <summary>
        /// Gets all transport factories registered to the container.
        /// </summary>
        IEnumerable<ITransportFactory> GetAll();

        /// <summary>
        /// Gets transport factory from the container.
        /// </summary>
        /// <param name="localAddress">Local network address</param>
        /// <param name="transportType">Which protocol?</param>
        /// <param name="mode"></param>
        /// <returns>Transport factory or null if ITransportFactory is not found</returns>
        ITransportFactory TryGetFactory(string localAddress, TransportType transportType, TransportShareMode mode = TransportShareMode.Exclusive);

        /// <summary>
        /// Checks whether transport factory is registered to the container
        /// </summary>
        /// <param name="localAddress">Local IP Address</param>
        /// <param name="transportType">UDP or TCP</param>
        /// <param name="mode"></param>
        /// <returns>True if transport factory is registered, false if not</returns>
        bool ContainsFactory(string localAddress, TransportType transportType, TransportShareMode mode);

        /// <summary>
        /// Remove given transport from transport factory
        /// </summary>
        /// <param name="transport">Transport to remove</param>
        void RemoveTransport(ITransport transport);

        /// <summary>
        /// Create a new transport in transport factory from the local IP address.
        /// </summary>
        /// <param name="localAddress">Local network address</param>
        /// <param name="protocol">Network protocol type to be used</param>
        /// <param name="mode"></param>
        /// <returns>transport created into transport factory</returns>
        ITransport CreateTransport(string localAddress, TransportType protocol, TransportShareMode mode = TransportShareMode.Exclusive);
        /// <summary>
        /// This creates the transport on this exact port instead of picking one from the factory's
        /// MinPort..MaxPort range. As in the overload above, the mode defaults to Exclusive.
        /// </summary>
        ITransport CreateTransport(string localAddress, int port, TransportType protocol, TransportShareMode mode = TransportShareMode.Exclusive);

        /// <summary>
        /// Gets private IP addresses for this machine
        /// </summary>
        /// <returns>List of local IP addresses</returns>
        List<string> GetLocalAddresses();

        /// <summary>
        /// Removes network transports but keep the factory containers.
        /// </summary>
        void Reset();
    }
}
