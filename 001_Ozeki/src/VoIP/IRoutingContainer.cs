/*
 * Gives routing the session count under a master and parent session, an extension's status, and
 * extension lookup by ID.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Media;

    public interface IRoutingContainer
    {
        int GetSessionCount(string masterSessionID, string parentSessionID);
        
        ExtensionStatusResult CheckExtensionStatus(RouteInfo routeInfo);

        IExtensionBase GetExtension(string extensionID);
    }
}
