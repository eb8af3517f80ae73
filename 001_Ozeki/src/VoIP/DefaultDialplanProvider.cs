/*
 * Fallback dialplan named Default that routes a calling request straight to the dialed number and
 * keeps the default session mode.
 */
namespace Ozeki.VoIP
{
    internal class DefaultDialplanProvider : IDialplanProvider
    {
        public string Name
        {
            get { return "Default"; }
        }        

        public IDialplanResult GetDestination(RouteInfo routeInfo)
        {
            // Any routing state other than Calling gets no destination, only null.
            if (routeInfo.State != RoutingState.Calling)
            {
                return null;
            }
            return new Destination(routeInfo.DialInfo.Dialed) { DialInfo = routeInfo.DialInfo };
        }


        public SessionMode GetSessionMode(IBaseCall caller, IBaseCall callee, SessionMode defaultSessionMode)
        {
            return defaultSessionMode;
        }
    }
}
