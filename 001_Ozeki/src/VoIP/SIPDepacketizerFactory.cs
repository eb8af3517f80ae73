using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// An <see cref="ISIPDepacketizer"/> factory that creates different <see cref="ISIPDepacketizer"/> implementations based on a transport type.
    /// </summary>
    public class SIPDepacketizerFactory
    {
        private ISIPParser parser;

        /// <summary>
        /// Instantiates a new <see cref="SIPDepacketizerFactory"/> class.
        /// </summary>
        /// <param name="container">A dependency container instance from the singleton <see cref="SIPGateway" /> that contains all the SIP User Agent's components. </param>
        public SIPDepacketizerFactory(DependencyContainer container)
        {
            this.parser = container.Resolve<ISIPParser>();
        }

        /// <summary>
        /// Creates a new <see cref="ISIPDepacketizer"/> based on the provided parameters.
        /// </summary>
        /// <param name="type">The <see cref="TransportType"/> of the packets that the returned <see cref="ISIPDepacketizer"/> can parse.</param>
        /// <returns>A new instance of an <see cref="ISIPDepacketizer"/> that can parse packets of the given <see cref="TransportType"/>.</returns>
        public ISIPDepacketizer Create(TransportType type)
        {
            // Stream transports (TCP and TLS) get a depacketizer that keeps partial data between
            // reads; every other type gets null here, and callers fall back to GetDefault.
            if (type == TransportType.Tcp || type == TransportType.Tls)
            {
                return new TCPDepacketizer(this.parser);
            }

            return null;
        }

        /// <summary>
        /// Creates a new <see cref="ISIPDepacketizer"/> that can parse packets that arrived through <see cref="UDPTransport"/>.
        /// </summary>
        /// <returns>A new instance of an <see cref="ISIPDepacketizer"/> that can parse packets that arrived through <see cref="UDPTransport"/>.</returns>
        public ISIPDepacketizer GetDefault()
        {
            // Each call returns a fresh instance, so datagram parsing shares no state between
            // transports.
            return new UDPDepacketizer(this.parser);
        }
    }
}
