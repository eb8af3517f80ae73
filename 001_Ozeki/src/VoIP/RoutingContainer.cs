/*
 * Facade that routing code uses to query sessions, registered extensions and the extension status
 * checker. Each of these is resolved once from the DependencyContainer at construction.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class RoutingContainer : IRoutingContainer
    {
        private ISessionContainerPbx _sessionContainer;
        private IExtensionContainer _extensionContainer;
        private ICallManagerExtensions _cmExtensions;

        public RoutingContainer (DependencyContainer container)
        {
            _sessionContainer = container.Resolve<ISessionContainerPbx> ();
            _extensionContainer = container.Resolve<IExtensionContainer> ();
            _cmExtensions = container.Resolve<ICallManagerExtensions>();            
        }

        public int GetSessionCount(string masterSessionID, string parentSessionID)
        {
            return _sessionContainer.GetSessionCount(masterSessionID, parentSessionID);
        }

        public bool IsExtensionRegistered(string extensionID)
        {
            // An extension counts as registered exactly when the extension container returns one
            // for the ID.
            return _extensionContainer.GetExtension(extensionID) != null;
        }

        public ExtensionStatusResult CheckExtensionStatus(RouteInfo routeInfo)
        {
            // With no status checker installed the result is null, the same answer the default
            // checker gives.
            if (_cmExtensions.ExtensionStatusChecker == null)
            {
                return null;
            }
            
            return _cmExtensions.ExtensionStatusChecker.CheckStatus(routeInfo);
        }

        public IExtensionBase GetExtension(string extensionID)
        {
            return _extensionContainer.GetExtension (extensionID);
        }
    }
}
