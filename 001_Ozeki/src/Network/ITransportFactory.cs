using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;

using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.Network
{
    /// <summary>
    /// <para>ITransportFactory Interface</para>
    /// 
    /// <para>ITransportFactory is defined by 4 properties and 3 methods:</para>
    /// 
    /// <para>The MinPort property is the minimum number of the port range from where we choose the local port by calling CreateTransport method.</para>
    /// <para>The MaxPort property is the maximum number of the port range from where we choose the local port by calling CreateTransport method.
    /// The minimum value of MinPort can be 0, minimum value of MaxPort is MinPort value. Maximum value of MinPort and MaxPort is 65535.</para>
    /// <para>LocalAddress proerty shows which local address the transport factory uses for sending and receiveing network packets.</para>
    /// <para>ReservedPorts property contains the list of the reserved ports which cannot be used by CreateTransport method for creating transports.</para>
    /// 
    /// <para>ListenPort method is for listening a specific port. If a packet comes in on the specified port you will receive an event catched by callback argument.</para>
    /// <para>UnsubscribePort method is for unsubscribing a specific port.</para>
    /// 
    /// <para>CreateTransport method is used for creating transports.</para>
    /// <para>Close method is used for closing all created transports by transport factory and release allocated resources.</para>
    /// <para>TransportType property return transport type (UDP or TCP)</para>
    /// 
    /// <para>Example implementation of the interface (UDPTransport)</para>
    /// 
    /// <include file='../../docs/UDPTransportFactory.xml' path='/UDP/UDPTransportFactory/*'/>
    /// </summary>
    public interface ITransportFactory
    {
        /// <summary>
        /// Minimum local port
        /// </summary>
        int MinPort { get; set; }

        /// <summary>
        /// Maximum local port
        /// </summary>
        int MaxPort { get; set; }

        /// <summary>
        /// Reserved local ports
        /// </summary>
        IEnumerable<int> ReservedPorts { get; }

        /// <summary>
        /// Local IP address
        /// </summary>
        string LocalAddress { get; }

        /// <summary>
        /// Transport Type
        /// </summary>
        TransportType TransportType { get; }

		/// <summary>
		/// Create new transport to the given local address from the port range of the factory
		/// </summary>
		/// <param name="evenPort">Whether to allocate even number port</param>
		/// <returns>Transport allocated</returns>
		ITransport CreateTransport(bool evenPort = false);

		/// <summary>
		/// Create new transport to the given local address from the given local port
		/// </summary>
		/// <returns>Returns null if creating a transport failed, i.e. port is already in use</returns>
		ITransport CreateTransport(int localPort);
        
        /// <summary>
        /// Listen a port on a specific factory
        /// </summary>
        /// <param name="port">Port to subscribe to</param>
        /// <param name="callback">Callback in which events are received</param>
        /// <returns>True when listening started successfully, false if already listening or port is reserved</returns>
        bool ListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback);

	    /// <summary>
	    /// Unsubscribes given callback from event in given port
	    /// </summary>
	    /// <param name="port">Port to unsubscribe</param>
	    /// <param name="callback">Callback to remove from subscription for given port</param>
	    UnsubscribePortResult UnsubscribeListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback);

		/// <summary>
		/// TCP: Explicit remove transport from transport factory
		/// </summary>
		/// <param name="transport">Transport to remove</param>
		void Remove(ITransport transport);

        /// <summary>
        /// Close all transports and release all resources.
        /// After close, factory may not be used.
        /// </summary>
	    void Close();
    }
}
