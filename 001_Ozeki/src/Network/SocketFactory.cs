/*
 * Resolves a local address and port to an IP endpoint, without preferring IPv6, and creates a UDP
 * datagram or TCP stream socket of that endpoint's address family, bound to it. Resolution and
 * binding failures are both logged with a code and reported by returning null, so callers must
 * check the result. Any other transport type, Tls included, throws NotSupportedException instead.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Ozeki.Common;

namespace Ozeki.Network {
    /// <summary>
    /// Creates bound sockets for the supported transport types.
    /// </summary>
    internal static class SocketFactory {

        /// <summary>
        /// Creates a socket based on the given Transport type, and endpoint
        /// </summary>
        /// <returns>Socket object</returns>
        public static Socket CreateSocket(TransportType transportType, string localAddress, int localPort, int bufferSize, ILog logger)
        {
            IPEndPoint? localIpEndPoint = IPEndPointResolver.CreateIPEndPoint(localAddress, localPort, false);
            // A null endpoint means the address could not be resolved; no socket exists yet, so
            // nothing needs closing.
            if(localIpEndPoint == null) {
                logger.LogWithCode(10107, localAddress, localPort);
                return null;
            }

            Socket socket;
            if (transportType == TransportType.Udp)
            {
                socket = new Socket(localIpEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);

            }
            else if (transportType == TransportType.Tcp)
            {
                socket = new Socket(localIpEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            }
            else
            {
                throw new NotSupportedException();
            }
            // Both buffer sizes are applied before binding; a failure in any of the three steps,
            // for example a port already in use, lands in the catch below.
            try{
                    socket.ReceiveBufferSize = bufferSize;
                    socket.SendBufferSize = bufferSize;   
                    socket.Bind(localIpEndPoint);
            }
            catch (Exception e)
            {
                logger.LogWithCode(10106, localPort, e.Message);
                // The socket is closed so its handle is not kept open; an error while closing is
                // swallowed because null is returned either way.
                try {
                    socket.Close();
                }
                catch{}    
                return null; // Return null if failed
            }      
            return socket;
        }
    }
}
