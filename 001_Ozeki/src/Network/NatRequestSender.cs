using System;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    ///     Makes it simpler to send NAT requests and read the response regardless of the used NAT transport implementation.
    /// </summary>
    public class NatRequestSender
    {
        /// <summary>
        ///     The underlying transport layer that is used to send STUN requests.
        /// </summary>
        public ITransport Transport { get; private set; }

        /// <summary>
        ///     The local endpoint through which the messages will be sent.
        /// </summary>
        public IPEndPoint LocalEndPoint { get; private set; }

        /// <summary>
        ///     A layer that manages sending request and processing responses.
        /// </summary>
        protected ContextLayer ContextLayer { get; private set; }

        /// <summary>
        ///     Occurs when the instance was Closed.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        ///     Construct a new <see cref="NatRequestSender" /> instance with the specified <paramref name="transport" />.
        /// </summary>
        /// <param name="transport">An instance of <see cref="ITransport" /> that will be used to send NAT messages.</param>
        public NatRequestSender(ITransport transport)
        {
            Transport = transport;
            // The local end point is built from the transport's own address and port, so replies
            // are matched against the socket the requests actually leave from.
            LocalEndPoint = IPEndPointResolver.CreateIPEndPoint(transport.LocalAddress, transport.LocalPort);
            // The transport layer subscribes to the transport's packets here; it is never
            // unsubscribed by this class, so the handler lives as long as the transport.
            NatTransportLayer transportLayer = new NatTransportLayer(LocalEndPoint, transport);
            ContextLayer = new ContextLayer(LocalEndPoint, transportLayer);
        }

        /// <summary>
        ///     Sends the specified <paramref name="context" /> to the server.
        /// </summary>
        /// <param name="context">A context that holds the information about the request.</param>
        public void SendContext(StunContext context)
        {
            ContextLayer.SendContext(context);
        }

        /// <summary>
        ///     Closes the instance and releases any resources it holds. Raises the <see cref="Closed" /> event.
        /// </summary>
        public void Close()
        {
            // Close only raises the event; releasing the transport is left to whoever handles
            // Closed, such as the factory that created this sender.
            var handler = Closed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
