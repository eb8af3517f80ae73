/*
 * Holds the state of one routing attempt: who is calling, what was first dialed, the destination
 * currently being dialed, the routing state and error from the last attempt, and the session
 * identifiers. CallRouter reads these values and, when re-routing, derives the next attempt's
 * parameters through Clone. SourceExtensionID and DialInfo are computed from SourceExtension and
 * Dialed, so both must be set before either is read. FromSIPCall builds the first set of
 * parameters from the caller's leg.
 */
using System.Collections.Generic;
using System;
using System.Text;
namespace Ozeki.VoIP
{
    public class RouteParams
    {
        /// <summary>
        /// Gets or sets the source extension information.
        /// </summary>
        /// <value>The source extension.</value>
        public IExtensionBase SourceExtension { get; set; }
        public string SourceExtensionID { get { return SourceExtension.ExtensionID; } }
        public DialInfo SourceInitialDialInfo { get; set; }

        /// <summary>
        /// The current dial info is whatever the current destination holds, so it differs from
        /// SourceInitialDialInfo once routing has moved to another destination.
        /// </summary>
        public DialInfo DialInfo { get { return Dialed.DialInfo; } }

        public Destination Dialed { get; set; }
        public RoutingState RouteState { get; set; }
        public SessionIds SessionIds { get; set; }
        public RoutingErrorResponse Error { get; set; }
        public RoutingResult PrevResult { get; set; }

        public List<Destination> PreExistingRouteSet { get; private set; }

        public bool IsIncomingCall { get; set; }
        public ISessionCall Transferee { get; set; }

        public Destination PrevDialedDestination { get; set; }

        /// <summary>
        /// A call counts as transferred exactly when a transferee leg is set.
        /// </summary>
        public bool IsTransferredCall { get { return Transferee != null; } }

        /// <summary>
        /// Needs SourceExtension and Dialed to be set, because it reads SourceExtensionID and
        /// DialInfo. The current dial info is printed only when it is not the same as the initial
        /// one.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Source:" + SourceExtensionID);

            if (SourceInitialDialInfo != null)
            {
                sb.Append(" Dialed:" + SourceInitialDialInfo.ToString().Trim());
            }
            if (DialInfo != SourceInitialDialInfo)
            {
                sb.Append(" Current:" + DialInfo.ToString());
            }
            if (IsIncomingCall) sb.Append(" [Incoming] ");
            else sb.Append(" [Outgoing] ");

            sb.Append("State:" + OzA_NiceTypeName.Get(RouteState));

            if (IsTransferredCall)
            {
                sb.Append(" [Transferred call]");
                if (Transferee != null) sb.Append(" Transferring:" + Transferee.ToString());
            }
            if (SessionIds != null)
            {
                sb.Append(" Session ID:" + SessionIds.MasterSessionId);
            }
            return sb.ToString();
        }

        public RouteParams()
        {
            PreExistingRouteSet = new List<Destination>();
            // New parameters start with a NotFound error. This is the error a dialplan abort
            // reports when no earlier routing result exists.
            Error = new RoutingErrorResponse(ResponseCodes.NotFound);
        }

        /// <summary>
        /// The caller leg's dial info serves both as the initial dial info and as the first
        /// destination to dial. RouteState, SessionIds and IsIncomingCall keep their defaults and
        /// must be set by the caller of this method.
        /// </summary>
        internal static RouteParams FromSIPCall(ISessionCall caller)
        {
            return new RouteParams
            {
                SourceExtension = caller.Owner,
                SourceInitialDialInfo = caller.DialInfo,
                Dialed = new Destination(caller.DialInfo)
            };
        }

        /// <summary>
        /// Dialed is copied through its own Clone. PreExistingRouteSet, SessionIds and the other
        /// references are shared with the original. Clearing the route set through one instance
        /// clears it for both. Error and RouteState are replaced by the arguments, so a null error
        /// argument leaves the clone without an error.
        /// </summary>
        internal RouteParams Clone(RoutingState state, RoutingErrorResponse error)
        {
            return new RouteParams
            {
                Error = error,
                RouteState = state,
                PreExistingRouteSet = PreExistingRouteSet,
                IsIncomingCall = IsIncomingCall,
                Transferee = Transferee,
                Dialed = Dialed.Clone(),
                SessionIds = SessionIds,
                SourceInitialDialInfo = SourceInitialDialInfo,
                SourceExtension = SourceExtension,
                PrevResult = PrevResult,
                PrevDialedDestination = PrevDialedDestination
            };
        }
    }
}
