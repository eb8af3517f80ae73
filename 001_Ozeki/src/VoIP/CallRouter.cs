/*
 * Decides what happens to a call by repeatedly asking the dialplan for a destination and checking
 * that destination against the routing container. Route runs one RouteOnce pass and then
 * ProcessRoutingResult. When the extension is missing or unavailable, that re-routes with cloned
 * parameters carrying the failure state, recursing back into Route so the dialplan can choose
 * again. Every destination tried is appended to the _routes history kept for the whole life of the
 * instance. That history drives loop detection and the depth limit which bounds this recursion.
 * Every result built through CreateRoutingResult also records its parameters in LastRouteParams.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class CallRouter
    {
        private IDialplanProvider _dialplanProvider;
        private IRoutingContainer _routingContainer;
        /// <summary>
        /// Ring time substituted for dialplan destinations whose ring time is 5 or less.
        /// </summary>
        private int _defaultRingTime;

        /// <summary>
        /// Routing History (list of destinations)
        /// The list is a property of CallRouter, because this instance is created in the beginning of
        /// the routing process and this instance is only destructed when the routing process is finished,
        /// so while the routing process is running the the list will live on the whole time.
        /// </summary>
        private List<Destination> _routes;
        /// <summary>
        /// Replaced on each Route and RouteOnce call with a logger named after the current session
        /// ID.
        /// </summary>
        private ILog _sLogger;

        /// <summary>
        /// Gets the parameters of last route process.
        /// </summary>
        /// <value>The last route process parameters.</value>
        public RouteParams LastRouteParams { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CallRouter"/> class.
        /// </summary>
        /// <param name="defaultRingTime">Default ring time.</param>
        /// <param name="routingContainer">Routing container.</param>
        /// <param name="dialplanProvider">Dialplan provider.</param>
        public CallRouter(int defaultRingTime, IRoutingContainer routingContainer, IDialplanProvider dialplanProvider)
        {
            _routingContainer = routingContainer;
            _dialplanProvider = dialplanProvider;
            _defaultRingTime = defaultRingTime;
            _routes = new List<Destination>();
        }

        /// <summary>
        /// This is the core of the routing, one of the most important in PBX.
        /// Here we decide what we do with the call, based on the information in routeParams.
        /// This method calls itself besically.
        /// </summary>
        /// <param name="routeParams">Contains all the necessary informations for the route.</param>
        public RoutingResult Route(RouteParams routeParams)
        {
            // The session ID is needed for the logger name and the depth check, so routing stops
            // with an Error result before anything else when it is missing.
            if (routeParams.SessionIds == null)
            {
                return new RoutingResult(RoutingResultStatus.Error, null);
            }
            _sLogger = LogManager.GetLogger(string.Format("{0}.{1}", Constants.Logger_PBX_Session, routeParams.SessionIds.SessionId));

            RoutingResult result = RouteOnce(routeParams);

            // Only ExtensionNotFound and ExtensionNotAvailable trigger another round. Every other
            // status, including LoopDetected, returns to the caller as produced.
            return ProcessRoutingResult(result, routeParams);
        }

        /// <summary>
        /// Skips the dialplan, the depth check and loop detection for the first hop. A not-found or
        /// unavailable result still goes through ProcessRoutingResult, whose re-route does consult
        /// the dialplan.
        /// </summary>
        public RoutingResult RouteWithoutDialplan(RouteParams routeParams, Destination destination)
        {
            if (routeParams.SessionIds == null)
            {
                return new RoutingResult(RoutingResultStatus.Error, null);
            }
            if (destination == null)
            {
                return new RoutingResult(RoutingResultStatus.Error, null);
            }

            RoutingResult result = RouteToDestination(routeParams, destination);

            return ProcessRoutingResult(result, routeParams);
        }

        public RoutingResult RouteOnce(RouteParams routeParams)
        {
            if (routeParams == null)
            {
                return new RoutingResult(RoutingResultStatus.Error, null);
            }

            RoutingResult result;

            // Routes supplied by the caller are folded into the history, so they count toward loop
            // detection and the 50-entry depth limit. The list is then emptied. Cloned parameters
            // share the same list, so without clearing, a re-route would add these entries again.
            foreach (var preSetRoute in routeParams.PreExistingRouteSet)
            {
                _routes.Add(preSetRoute);
            }
            routeParams.PreExistingRouteSet.Clear();

            _sLogger = LogManager.GetLogger(string.Format("{0}.{1}", Constants.Logger_PBX_Session, routeParams.SessionIds.SessionId));

            LogManager.LogWithCode(_sLogger, (int)PBXMessages.Router_StartRoute, routeParams.SourceExtensionID, routeParams.SourceInitialDialInfo.CallerID, routeParams.SourceInitialDialInfo.Dialed);

            // A true result means there is no DialInfo at all on the dialed destination, and the
            // call is reported as DialEmpty without asking the dialplan.
            if (CheckDialNumber(routeParams))
            {
                LogManager.LogWithCode(_sLogger, (int)PBXMessages.Router_DialNumberEmpty);
                return CreateRoutingResult(RoutingResultStatus.DialEmpty, routeParams, destination: null);
            }

            if (CheckMaxDepth(routeParams))
            {
                LogManager.LogWithCode(_sLogger, (int)PBXMessages.Router_MaxDepthReached);
                RoutingErrorResponse error = new RoutingErrorResponse(ResponseCodes.ServerInternalError);
                return CreateRoutingResult(RoutingResultStatus.MaxDepthReached, routeParams, error);
            }

            // 0. GetDestinationFromDialPlan  (returns a destination)
            result = GetDestinationFromDialPlan(routeParams);
            if (result == null)
                return CreateRoutingResult(RoutingResultStatus.DialplanDestinationError, routeParams);
            // Redirection, Reject, DialplanAbort and Error results go straight back without any
            // extension lookup.
            if (result.Status != RoutingResultStatus.Connect)
                return result;

            Destination nextDestination = result.DialplanResult as Destination;
            if (nextDestination == null) return result;

            // Defaults are applied before loop detection, so two dialplan results that differ only
            // in a missing caller ID or a short ring time compare after being filled in.
            nextDestination = SetDestinationDefaults(nextDestination, routeParams);

            LogManager.LogWithCode(_sLogger, (int)PBXMessages.Router_NextRouteDestination, nextDestination.ExtensionID, nextDestination.DialInfo.CallerID, nextDestination.DialInfo.Dialed);

            // Checked before RouteToDestination adds the destination to the history, so only an
            // earlier hop can match.
            if (DetectLoop(nextDestination))
            {

                RoutingErrorResponse error = new RoutingErrorResponse(ResponseCodes.TemporarilyUnavailable);

                        // When the previous round failed with its own error, for example busy,
                        // that error is kept instead of TemporarilyUnavailable. The caller then
                        // reports the original reason for the loop.
                        if (routeParams.PrevResult != null && routeParams.PrevResult.Error != null)
                            error = routeParams.PrevResult.Error;

                // LOOP DETECTED, RETURN TO CALLCONTROLLER TO HANDLE THE DISCONNECTION/REDIRECTION
                return CreateRoutingResult(RoutingResultStatus.LoopDetected, routeParams, error, nextDestination);
            }

            // route to Destination directly (in case of recall for example)
            return RouteToDestination(routeParams, nextDestination);
        }


        /// <summary>
        /// Translates the failure into a RoutingState for the next dialplan lookup. Not found
        /// becomes NotFound. Unavailable becomes Busy or NotFound when the extension status says
        /// so, or Error when it is anything else or unknown. For example, a busy extension
        /// re-routes with RouteState Busy and the busy result as PrevResult.
        /// </summary>
        private RoutingResult ProcessRoutingResult(RoutingResult result, RouteParams routeParams)
        {
            if (result.Status == RoutingResultStatus.ExtensionNotFound)
                return ReRoute(routeParams, RoutingState.NotFound, result, result.Error);

            if (result.Status == RoutingResultStatus.ExtensionNotAvailable)
            {
                RoutingState state = RoutingState.Error;

                if (result.ExtensionStatus != null)
                {
                    if (result.ExtensionStatus.Status == ExtensionStatus.Busy)
                        state = RoutingState.Busy;

                    if (result.ExtensionStatus.Status == ExtensionStatus.NotFound)
                        state = RoutingState.NotFound;
                }

                return ReRoute(routeParams, state, result, result.Error);
            }
            return result;
        }

        /// <summary>
        /// The cloned parameters carry the new state and error plus the failed result and its
        /// dialplan destination, so the next dialplan pass can see why the last hop failed.
        /// Recursion ends at a non-reroutable status or when CheckMaxDepth trips.
        /// </summary>
        private RoutingResult ReRoute(RouteParams routeParams, RoutingState state, RoutingResult prevResult, RoutingErrorResponse error = null)
        {
            RouteParams newParams = routeParams.Clone(state, error);
            newParams.PrevResult = prevResult;
            newParams.PrevDialedDestination = prevResult.DialplanDestination;
            return Route(newParams);
        }

        public RoutingResult RouteToDestination(RouteParams routeParams, Destination nextDestination)
        {
            if (nextDestination == null || nextDestination.ExtensionID == null)
            {
                LogManager.LogWithCode(_sLogger, (int)PBXMessages.Router_CannotRouteToNullDest);
                return CreateRoutingResult(RoutingResultStatus.Error, routeParams, destination: nextDestination);
            }
            // A copy is recorded before the extension lookup, so destinations that turn out
            // missing or busy still count toward loop detection and the depth limit.
            _routes.Add(nextDestination.Clone());

            IExtensionBase exBase = _routingContainer.GetExtension(nextDestination.ExtensionID);

            if (exBase == null)
            {
                LogManager.LogWithCode(_sLogger, (int)PBXMessages.Router_CouldNotFindExtension, nextDestination.ExtensionID);
                return CreateRoutingResult(RoutingResultStatus.ExtensionNotFound, routeParams, destination: nextDestination);
            }

            // Done after the lookup, because SIP addresses are only filled in when the resolved
            // extension is a SIP client.
            nextDestination = SetDestinationSIPValues(nextDestination, routeParams, exBase);

            RouteInfo routeInfo = RouteInfo.FromRouteParams(routeParams, nextDestination);
            ExtensionStatusResult extensionStatusResult = _routingContainer.CheckExtensionStatus(routeInfo);

            if (extensionStatusResult != null && extensionStatusResult.Status != ExtensionStatus.Available)
            {

                RoutingErrorResponse error = null;

                // A response code is attached only when the status check supplied a positive error
                // code. Otherwise the result carries no error, and CreateRoutingResult leaves
                // routeParams.Error as it was.
                if (extensionStatusResult.Status != ExtensionStatus.Available && extensionStatusResult.ErrorCode > 0)
                {
                    error = new RoutingErrorResponse(extensionStatusResult.ErrorCode, extensionStatusResult.ReasonPhrase);
                }

                var res = CreateRoutingResult(RoutingResultStatus.ExtensionNotAvailable, routeParams, error, nextDestination);
                res.ExtensionStatus = extensionStatusResult;
                return res;
            }
            // Success is the only path that sets DestinationExtension, so callers can take the
            // extension object without looking it up again.
            var result = CreateRoutingResult(RoutingResultStatus.Connect, routeParams, destination: nextDestination);
            result.DestinationExtension = exBase;
            return result;
        }

        private Destination SetDestinationDefaults(Destination dest, RouteParams routeParams)
        {
            Destination newDest = dest.Clone();
            // Works on a copy so the dialplan's own destination is not modified. A ring time of 0
            // or 5 becomes the default, for example 30, while 6 is kept.
            if (dest.RingTime <= 5) newDest.RingTime = _defaultRingTime;

            string callerDisplay = null;
            string callerId = null;
            string dialed = null;
            SIPAddress sipCallerId = null;
            SIPAddress sipDialed = null;
            if (dest.DialInfo != null)
            {
                callerDisplay = dest.DialInfo.CallerDisplay;
                callerId = dest.DialInfo.CallerID;
                dialed = dest.DialInfo.Dialed;
                sipCallerId = dest.DialInfo.SIPCallerID;
                sipDialed = dest.DialInfo.SIPDialed;
            }

            DialInfo sourceDI = routeParams.SourceInitialDialInfo;

            // Dialed number and caller ID fall back to the call's initial dial info. Caller ID
            // then falls back to the source extension ID. For example, with no destination dial
            // info, an initial dialed number of 200, an empty caller ID and source extension 100,
            // the result dials 200 with caller ID 100. Caller display and the SIP addresses are
            // carried over but not defaulted here.
            if (string.IsNullOrEmpty(dialed))
                dialed = sourceDI.Dialed;

            if (string.IsNullOrEmpty(callerId))
                callerId = sourceDI.CallerID;
            
            if (string.IsNullOrEmpty(callerId))
                 callerId = routeParams.SourceExtensionID;

            newDest.DialInfo = ExDialInfo.Create(dialed, callerDisplay, callerId, sipDialed, sipCallerId);

            return newDest;
        }

        /// <summary>
        /// For SIP client extensions only, each missing SIP address is taken from the call's
        /// initial dial info, or else built by the client from the plain string. The user name, and
        /// for the caller the display name, are then overwritten from the plain strings when those
        /// are non-empty. Addresses already present on the destination are left as they are.
        /// </summary>
        private Destination SetDestinationSIPValues(Destination dest, RouteParams routeParams, IExtensionBase destExtension)
        {
            IPBXSIPClient sipClient = destExtension as IPBXSIPClient;
            if (sipClient == null) return dest;

            Destination newDest = dest.Clone();

            DialInfo sourceDI = routeParams.SourceInitialDialInfo;
            string callerDisplay = null;
            string callerId = null;
            string dialed = null;
            SIPAddress sipCallerId = null;
            SIPAddress sipDialed = null;
            if (dest.DialInfo != null)
            {
                callerDisplay = dest.DialInfo.CallerDisplay;
                callerId = dest.DialInfo.CallerID;
                dialed = dest.DialInfo.Dialed;
                sipCallerId = dest.DialInfo.SIPCallerID;
                sipDialed = dest.DialInfo.SIPDialed;
            }

            if (sipDialed == null)
            {
                sipDialed = sourceDI.SIPDialed;
                if (sipDialed == null)
                {
                    sipDialed = sipClient.GetDialInfoSIPAddress(dialed);
                }
                if (!string.IsNullOrEmpty(dialed))
                    sipDialed.UserName = dialed;
            }

            if (sipCallerId == null)
            {
                sipCallerId = sourceDI.SIPCallerID;
                if (sipCallerId == null)
                {
                    sipCallerId = sipClient.GetDialInfoSIPAddress(callerId);
                }
                if (!string.IsNullOrEmpty(callerId))
                    sipCallerId.UserName = callerId;

                if (!string.IsNullOrEmpty(callerDisplay))
                    sipCallerId.DisplayName = callerDisplay;
            }

            newDest.DialInfo = ExDialInfo.Create(dialed, callerDisplay, callerId, sipDialed, sipCallerId);

            return newDest;
        }

        private RoutingResult CreateRoutingResult(RoutingResultStatus status, RouteParams routeParams, IDialplanResult destination)
        {
            return CreateRoutingResult(status, routeParams, null, destination);
        }

        /// <summary>
        /// Every result built here updates LastRouteParams to these parameters. A non-null error is
        /// also written into routeParams.Error, so the parameters object ends up holding the latest
        /// error for later clones and dialplan aborts.
        /// </summary>
        private RoutingResult CreateRoutingResult(RoutingResultStatus status, RouteParams routeParams, RoutingErrorResponse error = null, IDialplanResult dialplanResult = null)
        {
            RoutingResult result = new RoutingResult(status, dialplanResult)
            {
                LastRoutingState = routeParams.RouteState
            };
            LastRouteParams = routeParams;
            if (error != null)
            {
                LastRouteParams.Error = error;
                result.Error = error;
            }

            return result;
        }

        private bool CheckDialNumber(RouteParams routeParams)
        {
            if (routeParams.DialInfo == null) return true;
            return false;
        }

        /// <summary>
        /// Routing stops when the history holds 50 destinations, or when the container already has
        /// 10 or more sessions under this master and parent session. The first limit bounds the
        /// recursion through ReRoute, because each extension lookup adds one history entry.
        /// </summary>
        private bool CheckMaxDepth(RouteParams routeParams)
        {
            if (_routes.Count >= 50) return true;
            if (_routingContainer.GetSessionCount(routeParams.SessionIds.MasterSessionId, routeParams.SessionIds.ParentSessionId) >= 10) return true;

            return false;
        }

        /// <summary>
        /// Equality is Destination.Equals against every earlier hop, including pre-set routes. A
        /// destination chosen a second time is treated as a loop.
        /// </summary>
        private bool DetectLoop(Destination dest)
        {
            if (dest == null)
                return false;

            for (int i = 0; i < _routes.Count; i++)
            {
                if (_routes[i].Equals(dest))
                {
                    if (_routes.Count > 1 && i <= (_routes.Count - 1))
                        LogManager.LogWithCode(_sLogger, (int)PBXMessages.Router_RoutingLoopDetected);

                    return true;
                }
            }
            return false;
        }

        private IDialplanResult GetDestination(RouteParams routeParams)
        {
            LogManager.LogWithCode(_sLogger, (int)PBXMessages.Router_GetDestinationFromDialPlan);
            RouteInfo routeInfo = RouteInfo.FromRouteParams(routeParams);
            return _dialplanProvider.GetDestination(routeInfo);
        }

        /// <summary>
        /// Gets the destination from dialplan. 
        /// This method calls the Dialplan to return a destination for the call.
        /// </summary>
        private RoutingResult GetDestinationFromDialPlan(RouteParams routeParams)
        {
            IDialplanResult dpDestination = GetDestination(routeParams);

            // With no dialplan answer, the abort carries the previous round's error when there was
            // a previous round, even if that error is null. Otherwise it carries the parameters'
            // own error, which RouteParams initialises to NotFound.
            if (dpDestination == null)
            {
                LogManager.LogWithCode(_sLogger, (int)PBXMessages.Router_NoDestinationReturned, "null");
                RoutingErrorResponse error = routeParams.Error;
                if (routeParams.PrevResult != null)
                    error = routeParams.PrevResult.Error;

                return CreateRoutingResult(RoutingResultStatus.DialplanAbort, routeParams, error);
            }

            LogManager.LogWithCode(_sLogger, (int)PBXMessages.Router_NoDestinationReturned, dpDestination.Type);
            // REDIRECT
            RedirectDestination redirectDest = dpDestination as RedirectDestination;
            // Checks run in a fixed order: redirect, then reject, then a plain Destination. A
            // reject is always reported with BusyHere.
            if (redirectDest != null)
            {
                LogManager.LogWithCode(_sLogger, (int)PBXMessages.Router_RedirectDestinationPosition, redirectDest.RedirectionInfo);
                return CreateRoutingResult(RoutingResultStatus.Redirection, routeParams, (IDialplanResult)redirectDest);
            }

            RejectDestination rejectDest = dpDestination as RejectDestination;
            if (rejectDest != null)
            {
                LogManager.LogWithCode(_sLogger, (int)PBXMessages.Router_RejectDp);

                RoutingErrorResponse error = new RoutingErrorResponse(ResponseCodes.BusyHere);
                return CreateRoutingResult(RoutingResultStatus.Reject, routeParams, error, rejectDest);
            }

            Destination dest = dpDestination as Destination;
            if (dest == null)
            {
                LogManager.LogWithCode(_sLogger, (int)PBXMessages.Router_DestinationError);
                return CreateRoutingResult(RoutingResultStatus.Error, routeParams);
            }

            // A destination without an extension ID cannot be looked up, so it is reported as an
            // error here rather than reaching RouteToDestination.
            if (dest.ExtensionID == null)
            {
                LogManager.LogWithCode(_sLogger, (int)PBXMessages.Router_DestinationError);
                return CreateRoutingResult(RoutingResultStatus.Error, routeParams);
            }

            return CreateRoutingResult(RoutingResultStatus.Connect, routeParams, dpDestination);
        }
    }
}
