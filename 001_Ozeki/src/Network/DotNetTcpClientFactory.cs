using System;
using System.Collections.Generic;
using Ozeki.Common;

using TransportType = Ozeki.Network.TransportType;

namespace Ozeki.Network
{
    /// <summary>
    /// Creates TCP client transports on local ports within a port range.
    /// </summary>
    public class DotNetTcpClientFactory : ITransportFactory
    {
        /// <summary>
        /// The last port tried; it starts at minPort-1 so the first call tries MinPort.
        /// </summary>
        private int portCounter;
        private object sync;
        private List<DotNetTcpClient> clients;

        /// <summary>
        /// Initializes a new instance of TransportFactory class.
        /// </summary>
        /// <param name="localAddress">The local IP address</param>
        /// <param name="minPort">Lowest local TCP port</param>
        /// <param name="maxPort">Highiest local TCP port</param>
        public DotNetTcpClientFactory(string localAddress, int minPort, int maxPort)
        {
            MinPort = minPort;
            MaxPort = maxPort;
            LocalAddress = localAddress;
            ReservedPorts = new List<int>();
            this.sync = new object();
            this.clients = new List<DotNetTcpClient>();
            // Values from the previous search persist, so the scan starts just after the last port
            // used.
            this.portCounter = minPort - 1;
        }

        /// <summary>
        /// Gets the lowest local TCP port
        /// </summary>
        public int MinPort { get; set; }

        /// <summary>
        /// Gets the highest local TCP port
        /// </summary>
        public int MaxPort { get; set; }

        /// <summary>
        /// Gets the reserved TCP ports
        /// </summary>
        public IEnumerable<int> ReservedPorts { get; private set; }

        /// <summary>
        /// Gets the local IP Address
        /// </summary>
        public string LocalAddress { get; private set; }

        /// <summary>
        /// Gets the Transport type of this instance
        /// </summary>
        public TransportType TransportType
        {
            get { return TransportType.Tcp; }
        }

        /// <summary>
        /// Creates a new TCP Transport by using an unused TCP port. 
        /// </summary>
        /// <param name="evenPort">Whether to use only even numbered ports (RTP), or any port.</param>
        /// <returns>ITransport instance or null in case of no available port</returns>
        public ITransport CreateTransport(bool evenPort = false)
        {
            lock (sync)
            {
                // The scan goes round the range once, wrapping after MaxPort, and stops on
                // reaching the starting point.
                bool portRoundStarted = false;
                int originalPortValue = portCounter;

                while (true)
                {
                    portCounter++;
                    // After wrapping, reaching the first counter value means every port has been
                    // tried, so the method returns null.
                    if (portRoundStarted && portCounter >= originalPortValue)
                        break;
                    if (portCounter > MaxPort)
                    {
                        portRoundStarted = true;
                        portCounter = MinPort;
                    }

                    if (!evenPort)
                    {
                        ITransport trans = CreateTransport(portCounter);
                        if (trans != null)
                            return trans;
                        continue;
                    }

                    // In even mode an odd port with no room above it wraps to MinPort; if MinPort
                    // is odd it is then bumped to the next even port.
                    if ((portCounter % 2 == 1) && (portCounter + 1 > MaxPort))
                    {
                        portRoundStarted = true;
                        portCounter = MinPort;
                    }

                    // Odd ports are moved up one, e.g. 20001 becomes 20002.
                    if (portCounter % 2 != 0)
                        portCounter = portCounter + 1;

                    ITransport t = CreateTransport(portCounter);
                    if (t != null)
                        return t;
                }
                return null;
            }
        }

        /// <summary>
        /// Creates a new TCP Transport. The caller is responsible for the port.
        /// </summary>
        /// <param name="localPort">The port number to use</param>
        /// <returns>ITransport instance or null if the port is busy</returns>
        public ITransport CreateTransport(int localPort)
        {
            // Failure to bind returns null and is the signal to skip this port; the client list is
            // not locked here.
            try
            {
                var client = new DotNetTcpClient(LocalAddress, localPort);
                if (client.Init())
                {
                    clients.Add(client);
                    return client;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Listening is not supported by this factory; always returns false.
        /// </summary>
        public bool ListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
        {
            return false;
        }

        /// <summary>
        /// Listening is not supported by this factory; always returns NotSuccess.
        /// </summary>
        public UnsubscribePortResult UnsubscribeListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
        {
            return UnsubscribePortResult.NotSuccess;
        }

        /// <summary>
        /// Remove client from client array, and close it.
        /// </summary>
        /// <param name="transport"></param>
        public void Remove(ITransport transport)
        {
            DotNetTcpClient dotNetTcpClient = transport as DotNetTcpClient;
            if (dotNetTcpClient == null)
                return;
            // Closing the transport also releases its port for later scans.
            clients.Remove(dotNetTcpClient);
            dotNetTcpClient.Close();
        }

        /// <summary>
        /// Called to free any resources.
        /// </summary>
        public void Close()
        {
            // The list is replaced without closing the clients it held.
            clients = new List<DotNetTcpClient>();
        }
    }
}
