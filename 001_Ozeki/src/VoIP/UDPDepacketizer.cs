using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// An implementation of the <see cref="ISIPDepacketizer"/> interface for parsing <see cref="UDPTransport"/> received raw messages.
    /// </summary>
    internal class UDPDepacketizer : ISIPDepacketizer
    {
        private ISIPParser parser;

        /// <summary>
        /// Instantiates an instance of the <see cref="UDPDepacketizer"/> class. 
        /// </summary>
        /// <param name="sipParser">An implementation of the <see cref="ISIPParser"/> interface.</param>
        public UDPDepacketizer(ISIPParser sipParser)
        {
            parser = sipParser;
        }

        /// <summary>
        /// Parses a raw message to an array of <see cref="SIPMessage"/> objects.
        /// </summary>
        /// <param name="packet">The raw SIP message.</param>
        /// <returns>A (generic) collection of <see cref="SIPMessage"/> received by the <see cref="UDPTransport"/>.</returns>
        public IEnumerable<SIPMessage> ReceivePacket(string packet)
        {
            // A datagram holds whole messages, so no state is kept between calls.
            return parser.ParseMany(packet);
        }
    }
}
