/*
 * Status checker whose CheckStatus returns null for every route.
 */
namespace Ozeki.VoIP
{
    internal class DefaultExtensionStatusChecker : IExtensionStatusChecker
    {
        public ExtensionStatusResult CheckStatus(RouteInfo routeParams)
        {
            return null;
        }
    }
}
