using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// The origin of the descriptions this side sends: every Update raises the session version
    /// by one, as each new offer or answer must (RFC 3264 8).
    /// </summary>
    public class LocalOrigin : Origin
    {
        private readonly object _sync = new object();

        public LocalOrigin(string username, string sessionId, ulong sessionVersion, AddressType addressType)
            : base(username, sessionId, sessionVersion, addressType, null)
        {
        }

        public LocalOrigin(string username, string sessionId, ulong sessionVersion, string address)
            : base(username, sessionId, sessionVersion, AddressType.IP4, address)
        {
        }

        /// <summary>
        /// Raises the version; a non-null address also replaces the address.
        /// </summary>
        public void Update(string localAddress)
        {
            lock (_sync)
            {
                SessionVersion++;
                if (localAddress != null)
                    Address = localAddress;
            }
        }
    }
}
