using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Creates transport classes for NAT connections.
    /// </summary>
    public class NatTransportFactory : ITransportFactory
    {
        /// <summary>
        /// Decorator over another factory: each created transport is also stored in the container
        /// so NAT methods can find it by local end point.
        /// </summary>
        private ITransportFactory _transportFactory;
        private NatTransportContainer _transportContainer;

        private ConcurrentDictionaryEx<int, EventHandler<GenericEventArgs<ITransport>>> _callbacks;

        public NatTransportFactory(ITransportFactory transportFactory, NatTransportContainer transportContainer)
        {
            _callbacks = new ConcurrentDictionaryEx<int, EventHandler<GenericEventArgs<ITransport>>>();
            _transportFactory = transportFactory;
            _transportContainer = transportContainer;
        }

        /// <summary>
        /// Gets and sets the minimal port number, from which the random port numbers are chosen.
        /// </summary>
        public int MinPort
        {
            get
            {
                return _transportFactory.MinPort;
            }
            set
            {
                _transportFactory.MinPort = value;
            }
        }

        /// <summary>
        /// Gets and sets the maximal port number, from which the random port numbers are chosen.
        /// </summary>
        public int MaxPort
        {
            get
            {
                return _transportFactory.MaxPort;
            }
            set
            {
                _transportFactory.MaxPort = value;
            }
        }

        /// <summary>
        /// Gets the port numbers which can not be used for local binding.
        /// </summary>
        public IEnumerable<int> ReservedPorts
        {
            get { return _transportFactory.ReservedPorts; }
        }

        /// <summary>
        /// Gets the local network address this transport layer is representing.
        /// </summary>
        public string LocalAddress 
        { 
            get
            {
                return _transportFactory.LocalAddress;
            } 
        }

        /// <summary>
        /// Gets the type of the transport chanell that this instance represnets.
        /// </summary>
        public TransportType TransportType
        {
            get
            {
                return _transportFactory.TransportType;
            }
        }

        /// <summary>
        /// Creates a transport chanell with a random local port.
        /// </summary>
        /// <param name="evenPort">
        /// <para>Denote the needed parity of the port number.</para>
        /// <para>TRUE:  The created chanell gets an even local port number.</para>
        /// <para>FALSE: The created chanell gets an odd  local port number.</para>
        /// </param>
        /// <returns>The created transport chanell.</returns>
        /// <example>The following example shows how a transport chanell can be created:
        /// <code>
        /// ITransport transport = tfactory.CreateTransport(true);
        /// </code>
        /// </example>
        public ITransport CreateTransport(bool evenPort)
        {
            ITransport transport = _transportFactory.CreateTransport(evenPort);
            return CreateNatTransport(transport);
        }

        /// <summary>
        /// Creates a transport chanell with a given local port.
        /// </summary>
        /// <param name="localPort">A specific port to create a transport chanell on.</param>
        /// <returns>The created transport chanell.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Threw when the given port number is out of the port number range this factory instance works with (MinPort, MaxPort).</exception>
        /// <exception cref="PortConflictException">Threw when the given port number has already been used to create another chanell.</exception>
        /// <exception cref="PortReservedException">Threw when the the given port number is in the list of reserved ports (ReservedPorts).</exception>
        /// <example>The following example shows how a transport chanell can be created:
        /// <code>
        /// ITransport transport = tfactory.CreateTransport(8080);
        /// </code>
        /// </example>
        public ITransport CreateTransport(int localPort)
        {
            ITransport transport = _transportFactory.CreateTransport(localPort);
            return CreateNatTransport(transport);
        }

        /// <summary>
        ///  Starts to listen to a port and detects messages from new transports. 
        /// </summary>
        /// <param name="port"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool ListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
        {
            // Only one callback per port is kept; a second one registered on the same port is
            // ignored.
            _callbacks.TryAdd(port, callback);
            // The inner factory always calls ListenCallback, which adds the transport to the
            // container and then calls the caller's own callback.
            return _transportFactory.ListenPort(port, ListenCallback);
        }

        /// <summary>
        /// Unsubscribes the listening to fail to detect new connections.
        /// </summary>
        /// <param name="port"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public UnsubscribePortResult UnsubscribeListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
        {
            // Removes by port only; the callback argument is not compared.
            _callbacks.TryRemove(port);
            return _transportFactory.UnsubscribeListenPort(port, ListenCallback);
        }

        /// <summary>
        /// Removes a transport according to this factory.
        /// </summary>
        /// <param name="transport">The transport to remove.</param>
        public void Remove(ITransport transport)
        {
            var natTransport = transport as NatTransport;
            if (natTransport != null)
            {
                // The wrapper is closed before its inner transport is removed from the factory and
                // the container.
                natTransport.Close();
                _transportFactory.Remove(natTransport.Transport);
                _transportContainer.RemoveTransport(natTransport.Transport);
                return;
            }
            _transportContainer.RemoveTransport(transport);
            _transportFactory.Remove(transport);
        }

        /// <summary>
        /// Closes all transports under the factory including the NAT transports.
        /// </summary>
        public void Close()
        {
            // Closes only the inner factory; the container is not cleared here.
            if(_transportFactory != null)
                _transportFactory.Close();
        }

        /// <summary>
        /// Despite its name, this returns the same transport unwrapped; it only registers it in the
        /// container. Null passes through.
        /// </summary>
        private ITransport CreateNatTransport(ITransport transport)
        {
            if (transport == null)
                return null;

            _transportContainer.AddTransport(transport);
            return transport;
        }

        private void ListenCallback(object sender, GenericEventArgs<ITransport> trans)
        {
            ITransport transport = CreateNatTransport(trans.Item);
            EventHandler<GenericEventArgs<ITransport>> value;
            // Uses the port of the received transport to find the callback registered by
            // ListenPort.
            _callbacks.TryGetValue(trans.Item.LocalPort, out value);
            if (value != null)
                value(this, new GenericEventArgs<ITransport>(transport));
        }
    }
}
