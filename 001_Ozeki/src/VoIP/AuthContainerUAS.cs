using System.Collections.Concurrent;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The extensions that passed digest authentication, by the client ID (transport, identity
    /// and auth name) of the request that authenticated them.
    /// </summary>
    internal class AuthContainerUAS
    {
        private readonly ConcurrentDictionary<SIPClientID, IUserAgentInstance> _authenticated;

        public AuthContainerUAS(DependencyContainer container)
        {
            _authenticated = new ConcurrentDictionary<SIPClientID, IUserAgentInstance>();
        }

        /// <summary>
        /// A later authentication of the same client replaces the earlier one.
        /// </summary>
        public void AddOrUpdate(SIPClientID clientID, IUserAgentInstance extension)
        {
            _authenticated[clientID] = extension;
        }

        public bool TryRemove(SIPClientID clientID)
        {
            IUserAgentInstance removed;
            return _authenticated.TryRemove(clientID, out removed);
        }

        /// <summary>
        /// Null when the client has not authenticated.
        /// </summary>
        public object TryGetValue(SIPClientID clientID)
        {
            IUserAgentInstance extension;
            _authenticated.TryGetValue(clientID, out extension);
            return extension;
        }
    }
}
