using System;
using System.Collections.Generic;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    ///     Creates STUN clients and parses NAT configuration.
    /// </summary>
    public class NatRequestSenderFactory : IContainerChecker
    {
        /// <summary>
        /// Every sender handed out is tracked until it raises Closed, so IsCleared reports whether
        /// any are still open.
        /// </summary>
        private ITransportFactoryContainer _transportFactory;
        private List<NatRequestSender> _createdItems;

        /// <summary>
        ///     Constructs an instance of <see cref="NatRequestSenderFactory" />.
        /// </summary>
        /// <param name="container"></param>
        public NatRequestSenderFactory(DependencyContainer container)
        {
            _transportFactory = container.Resolve<ITransportFactoryContainer>();
            _createdItems = new List<NatRequestSender>();
        }

        /// <summary>
        ///     Creates a NAT client that sends its requests to the specified server.
        /// </summary>
        /// <param name="localAddress">NAT client will be bound to this address.</param>
        /// <param name="remoteEndPoint">The server the requests are sent to.</param>
        /// <returns>NAT Client.</returns>
        public NatRequestSender Create(string localAddress, IPEndPoint remoteEndPoint)
        {
            // A missing server yields null rather than an exception, and no transport is allocated
            // in that case.
            if (remoteEndPoint == null)
                return null;

            // Exclusive UDP mode gives each sender its own socket, so its responses are not mixed
            // with other traffic.
            ITransport transport = _transportFactory.CreateTransport(localAddress, TransportType.Udp, TransportShareMode.Exclusive);
            if (transport == null)
                return null;
            transport.Connect(remoteEndPoint.Address.ToString(), remoteEndPoint.Port);

            NatRequestSender requestSender = new NatRequestSender(transport);
            // Subscribing before adding to the list ensures every tracked sender can remove itself
            // when closed.
            requestSender.Closed += RequestSender_Closed;
            _createdItems.Add(requestSender);
            return requestSender;
        }

        private void RequestSender_Closed(object sender, EventArgs e)
        {
            NatRequestSender async = sender as NatRequestSender;
            if (async == null)
                return;

            // The transport is returned to the factory before the sender is dropped from the
            // tracking list.
            _transportFactory.RemoveTransport(async.Transport);
            _createdItems.Remove(async);
        }

        /// <summary>
        /// True only when every created sender has been closed.
        /// </summary>
        public bool IsCleared()
        {
            return _createdItems.Count == 0;
        }
    }
}
