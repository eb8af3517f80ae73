/*
 * Holds protocol handlers in the order they were added. Protocols exposes the live list, so a
 * handler added later is seen by any enumeration that starts afterwards.
 */
using System.Collections.Generic;

namespace Ozeki.Network
{
    internal class ProtocolHandlerContainer
    {
        private List<IProtocolHandler> protocols;

        public IEnumerable<IProtocolHandler> Protocols { get { return this.protocols; } }

        public ProtocolHandlerContainer()
        {
            protocols = new List<IProtocolHandler>();
        }

        public void Add(IProtocolHandler protocolHandler)
        {
            protocols.Add(protocolHandler);
        }
    }
}
