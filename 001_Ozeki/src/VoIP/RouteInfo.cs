/*
 * Snapshot of one routing step that is handed to dialplans and status checkers. It holds the
 * source extension, the initially dialed and currently dialed info, the current and previous
 * destination, the routing state and the session IDs. It is built either fresh for a new call or
 * copied from RouteParams. Its setters are private, so consumers can only read it.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class RouteInfo
    {
        public IExtensionBase SourceExtension { get; private set; }

        public DialInfo SourceInitialDialInfo { get; private set; }

        public Destination PrevDialedDestination { get; private set; }

        /// <summary>
        /// Curent dialed number.
        /// </summary>
        public DialInfo DialInfo { get; private set; }

        /// <summary>
        /// Curent destination.
        /// </summary>
        public Destination DialedDestination { get; private set; }    

        public RoutingState State { get; private set; }

        public SessionIds SessionIds { get; private set; }

        public CallInfo Transferee { get; private set; }

        /// <summary>
        /// Leaves every property null so that FromRouteParams can fill them in.
        /// </summary>
        public RouteInfo() { }

        public RouteInfo(IExtensionBase sourceExtension, DialInfo sourceDialInfo,
            RoutingState state)
        {
            SourceExtension = sourceExtension;
            SourceInitialDialInfo= sourceDialInfo;
            // At the start the current dial info is the initial one. A new SessionIds built from
            // one generated ID uses that ID as both the master ID and the session ID.
            DialInfo = sourceDialInfo;

            State = state;
            DialedDestination = new Destination(sourceDialInfo.Dialed);            

            SessionIds = new SessionIds(UniqueIdGenerator.GenerateId());
        }

        internal static RouteInfo FromRouteParams(
            RouteParams routeParams, Destination dest = null)
        {
            RouteInfo info = new RouteInfo ();
            info.DialInfo = routeParams.DialInfo;
            info.SessionIds = routeParams.SessionIds;
            info.SourceInitialDialInfo = routeParams.SourceInitialDialInfo;
            info.SourceExtension = routeParams.SourceExtension;
            info.State = routeParams.RouteState;
            // An explicit dest replaces the destination held in routeParams.
            info.DialedDestination = dest ?? routeParams.Dialed;
            // Only a non-null previous destination is copied. Otherwise the property stays null.
            if (routeParams.PrevDialedDestination != null)
            {
                info.PrevDialedDestination = routeParams.PrevDialedDestination;
            }

            return info;
        }
    }
}
