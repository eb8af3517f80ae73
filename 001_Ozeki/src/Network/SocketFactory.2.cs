/*
 * Creates an IPv4 UDP or TCP socket, sets its send and receive buffer sizes and binds it to a
 * local address and port. Any other transport type throws NotSupportedException. An address that
 * cannot be resolved, or a failed buffer setting or bind, is logged and turns into a null return,
 * so callers must check the result for null.
 */
using Ozeki.Common;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

#pragma warning disable 67
#pragma warning disable 1573

namespace Ozeki.Network
{
    internal static class SocketFactory
    {
        public static Socket CreateSocket(TransportType transportType, string localAddress, int localPort, int bufferSize, ILog logger)
        {
            Socket socket;
            switch (transportType)
            {
                case TransportType.Udp:
                    {
                        socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        break;
                    }

                case TransportType.Tcp:
                    {
                        socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        break;
                    }
                default:
                    {
                        throw new NotSupportedException();
                    }
            }

            IPEndPoint ep = IPEndPointResolver.CreateIPEndPoint(localAddress, localPort);
            if (ep == null)
            {
                LogManager.LogWithCode(logger, 10107, localAddress, localPort);
                return null;
            }
            // Buffer sizes are applied before Bind, and a failure in any of the three steps closes
            // the socket, ignoring errors from Close itself, before returning null.
            try
            {
                socket.ReceiveBufferSize = bufferSize;
                socket.SendBufferSize = bufferSize;
                socket.Bind(ep);
            }
            catch (System.Exception e)
            {
                LogManager.LogWithCode(logger, 10106, localPort, e.Message);
                try
                {
                    socket.Close();
                }
                catch
                {
                }
                return null;
            }
            return socket;
        }
    }
}
