using Ozeki.Media;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Transferring call
    /// </summary>
    public class IncomingCallParams
    {
        /// <summary>
        /// Gets whether the call is a transferred call.
        /// </summary>
        /// <value>The is transferred call.</value>
        public bool IsTransferredCall { get; private set; }
        /// <summary>
        /// Gets the additional parameters. This parameter pair is available on the called extension.
        /// The parameters can be set by function DialParameters.SetAdditionalParameter(<parameter name>, <parameter value>).
        /// </summary>
        /// <value>The additional parameters.</value>
        public IDictionary<string, string> AdditionalParameters { get; internal set; }

        /// <summary>
        /// Session Ids (Call Id, From tag) of the call (if exists)
        /// </summary>
        /// <value>The session ld.</value>
        public SessionIds SessionIds { get; private set; }

        /// <summary>
        /// In case of Attended Transfer, gets the transferors previous Dial Destination.
        /// </summary>
        /// <value>The previous destination.</value>
        public Destination PrevDestination { get; private set; }

        /// <summary>
        /// The extension the call came from, when known.
        /// </summary>
        public IExtensionBase SourceExtension { get; set; }

        /// <summary>
        /// The dial info the source extension first dialed.
        /// </summary>
        public DialInfo SourceInitialDialInfo { get; set; }

        /// <summary>
        /// Media types the call may carry; unset by default.
        /// </summary>
        public IEnumerable<MediaType> SupportedMediaTypes { get; set; }

        /// <summary>
        /// Starts with an empty dictionary, so AdditionalParameters is never null on a default
        /// instance.
        /// </summary>
        public IncomingCallParams()
        {
            AdditionalParameters = new Dictionary<string, string>();
        }

        /// <summary>
        /// Built from the routing result and route parameters. The additional parameters come from
        /// the dialplan destination and are not copied, so changes affect the routing result's
        /// dictionary.
        /// </summary>
        internal static IncomingCallParams FromRouteInfo(RoutingResult routingResult, RouteParams routeParams)
        {
            return new IncomingCallParams
            {
                AdditionalParameters = routingResult.DialplanDestination.AdditionalParameters,
                IsTransferredCall = routeParams.IsTransferredCall,
                SessionIds = routeParams.SessionIds,
                SourceExtension = routeParams.SourceExtension,
                SourceInitialDialInfo = routeParams.SourceInitialDialInfo,
                PrevDestination = routeParams.PrevDialedDestination,
            };
        }
    }
}
