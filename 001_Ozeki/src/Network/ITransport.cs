using System;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// <para>This is a network transport interface (either UDP or TCP)</para>
    /// 
    /// <para>You may subscribe to following events: 
    /// 	PacketReceived,
    /// 	Closed,</para>
    /// 
    /// <para>This is an example implementation of the interface (UDP transport):</para>
    /// 
    /// <include file='../../docs/UDPTransport.xml' path='/UDP/UDPTransport/*'/>
    /// </summary>
    public interface ITransport
    {
        /// <summary>
        /// Return remote IP endpoint as string
        /// </summary>
        string RemoteAddress { get; }

        /// <summary>
        /// Local IP address
        /// </summary>
        string LocalAddress { get; }

        /// <summary>
        /// Local port number which is used in this transport
        /// </summary>
        int LocalPort { get; }

        /// <summary>
        /// Remote port number
        /// </summary>
        int RemotePort { get; }

        /// <summary>
        /// Which protocol does this transport use? (Other, Udp, Tcp, Tls, Stcp)
        /// </summary>
        TransportType Protocol { get; }

        /// <summary>
        /// Indicates whether transport is connected or closed
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Shared or Exclusive
        /// </summary>
        TransportShareMode ShareMode { get; }

		/// <summary>
		/// Sends data from the end point
		/// </summary>
		/// <param name="packet">Packet to send</param>
		/// <param name="remoteEP">Specify alternate remote endpoint for Shared UDP otherwise null</param>
		void Send(IPacket packet, IPEndPoint remoteEP = null);
		
		/// <summary>
		/// Connect transport to a remote endpoint.
		/// </summary>
		/// <param name="remoteEndPoint">DNS name or an IP address</param>
		/// <param name="remotePort">Remote port number</param>
		/// <returns>True if success false means failure and must close instance and create new one if want reconnection</returns>
		bool Connect(string remoteEndPoint, int remotePort);

        /// <summary>
        /// Packet Handler (UDP Only): callback event to provide custom sending of outgoing packets to other NAT Transport Parsing
        /// </summary>
        EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketHandler { get; set; }

        /// <summary>
        /// Packet received from remote transmitter
        /// </summary>
        event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketReceived;

        /// <summary>
        /// Transport closed
        /// </summary>
        event EventHandler<EventArgs> Closed;
    }
}
