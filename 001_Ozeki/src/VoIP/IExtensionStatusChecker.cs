/*
 * Reports an extension's status from the routing information of a call.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Media;

    public interface IExtensionStatusChecker
    {
        ExtensionStatusResult CheckStatus(RouteInfo routeParams);
    }
}
