using System.Net.Sockets;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// This class is for creating UDPRealTransport instances, managing sockets
    /// from a predefined port range.
    /// </summary>
    public class UDPRealTransportFactory : UDPProxyTransportFactory
    {
        /// <summary>
        /// This constructor is for initializing UDPRealTransportFactory with the local address
        /// and the port range.
        /// </summary>
        /// <param name="localAddress">The address of the local interface which is used by the factory for creating sockets.</param>
        public UDPRealTransportFactory(string localAddress, int portRangeMinimum, int portRangeMaximum) :
            base(localAddress, portRangeMinimum, portRangeMaximum) { }

        /// <summary>
        /// This method is for creating transport instances
        /// that are bound to UDP sockets.
        /// </summary>
        /// <param name="localPort">The UDP port number of the socket.</param>
        /// <returns>The UDP transport associated with the socket.</returns>
        public override ITransport CreateTransport(int localPort)
        {
            Socket socket;
            // CreateSocket is given the requested port; a null socket, when no socket could be
            // created, yields a null transport rather than an exception.
            CreateSocket(localPort, false, out socket);

            if (socket == null)
                return null;

            return new UDPRealTransport(socket, this);
        }

        /// <summary>
        /// This method is for removing a UDP transport that is associated to a UDP socket.
        /// </summary>
        /// <param name="transport">The UDP transport instance to be removed.</param>
        public override void Remove(ITransport transport)
        {
            // Only transports of this class are closed; anything else is ignored. Closing also
            // hands the socket back through RemoveSocket.
            UDPRealTransport classicTransport = transport as UDPRealTransport;
            if (classicTransport == null)
                return;
            classicTransport.Close();
        }
    }
}
