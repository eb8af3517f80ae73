/*
 * Routes calls to destinations, creates call sessions between a caller and a new outgoing leg, and
 * reacts to session events to reroute, redirect or transfer calls. A route starts at RouteCall,
 * which builds RouteParams from the call, runs a fresh CallRouter with the current dialplan
 * provider and defaults, and passes the RoutingResult to ProcessRoutingResult. A Connect result
 * starts a SIP or virtual session; every other status ends in a disconnect, redirect or reject
 * path. Sessions added through AddSession go into the shared session container and call container
 * and have their state and transfer events subscribed. When such a session ends busy, not found or
 * unanswered, the caller is routed again with the failed destination added to the pre-existing
 * route set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Object responsible for routing the calls and creating call sessions. Instances of this
    /// class must be created by the method LocalPBX.GetCallManager(), and cannot
    /// be created publicly.
    /// </summary>
    public class CallManager : ICallManager
    {
        #region fields

        /// <summary>
        /// Static and shared by all instances; every constructor call replaces it.
        /// </summary>
        public static OzLogSource LogSource;

        private IDialplanProvider dialplanProvider;
        private RoutingHistory routingHistory;
        private ISessionContainerPbx sessionContainer;
        private SessionFactory sessionFactory;
        private ICallManagerExtensions callManagerExtensions;
        private IRoutingContainer routingContainer;
        private SessionCallContainer callContainer;
        private IPBXOutgoingCallFactory callFactory;
        /// <summary>
        /// Attended transfers waiting for their Ready event; each entry is removed when Ready
        /// fires, whatever its result.
        /// </summary>
        private List<PendingAttendedTransfer> pendingAttendedTransfers;
        private ILog logger;
        /// <summary>
        /// Ring time used by the router and by filtered and attended-transfer sessions; the
        /// constructor sets it to 60.
        /// </summary>
        private int defaultRingTime;
        /// <summary>
        /// Fallback mode passed to DialplanProvider.GetSessionMode and used directly for filtered
        /// and attended-transfer sessions; ForceP2P after construction.
        /// </summary>
        private SessionMode sessionMode;

        #endregion

        #region public methods

        /// <summary>
        /// Returns true only when the call was fully handled here: there is no license, a call
        /// filter is set, and it returns an extension. The caller is then connected to that
        /// extension through a server-side leg, or answered with Busy Here (486) if no leg can be
        /// made. False tells PreRouteCall to let normal routing go on.
        /// </summary>
        private bool IsLicenseNotActivated_CreateFilteredCall(ISessionCall caller)
        {
            /* DOCLINE:
             * ----------------------------------
             * If license is not activated, try to create temporary calls.
             * label IsLicenseNotActivated_CreateFilteredCall
             * ----------------------------------
             */
            if (ProductLicenseType.NoLicense != LicenseManager.Instance.LicenseType)
                return false;

            // Without a filter there is nothing to send the call to, so routing continues
            // normally.
            if (callManagerExtensions.CallFilter == null)
                return false;

            IExtension blockedExtension = callManagerExtensions.CallFilter.FilterCall(caller);
            if (blockedExtension != null)
            {
                //sends some response to the caller
                IPBXSessionCall ipbxCall = callFactory.CreateOutgoingServerCall(blockedExtension, new DialParameters(caller.DialInfo));
                // If no leg can be created for the filter's extension, the caller is refused with
                // Busy Here, and the call still counts as handled.
                if (ipbxCall == null)
                {
                    caller.Invite.SendResponse(new InviteResponseArgs((int)ResponseCodes.BusyHere));
                    return true;
                }
                
                blockedExtension.OnCalled(ipbxCall, new IncomingCallParams());
                // No routing happened, so the manager defaults are used and no session IDs are
                // passed.
                CreateAndStartSession(caller, ipbxCall, SessionMode, DefaultRingTime);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the session type from the destination: a SIP client gets a SIP session, anything
        /// else gets a virtual session. A SIP client with no instance info is treated as
        /// unregistered, and the call is disconnected with whatever error the route params already
        /// hold.
        /// </summary>
        private void StartSession(ISessionCall caller, RoutingResult result, RouteParams routeParams)
        {
            IPBXSIPClient ipbxsipExtension = result.DestinationExtension as IPBXSIPClient;
            if (ipbxsipExtension != null)
            {
                if (ipbxsipExtension.InstanceInfo == null)
                {
                    OzLogger.Log(LogSource, LogLevel.Debug, "[Call router] Disconnecting call. Destination extension not registered. Call ID:" + caller.CallID + ";");
                    DisconnectIncomingCall(caller, routeParams);
                    return;
                }
                OzLogger.Log(LogSource, LogLevel.Debug, "[Call router] Starting SIP session. Call ID:" + caller.CallID + ";");
                StartSIPSession(caller, ipbxsipExtension, result, routeParams);
            }
            else
            {
                OzLogger.Log(LogSource, LogLevel.Debug, "[Call router] Starting virtual session. Call ID:" + caller.CallID + ";");
                StartVirtualSession(caller, result.DestinationExtension, result, routeParams);
            }
        }

        /// <summary>
        /// Builds a server-side leg to the destination with the callee dial info from the routing
        /// result. It then creates and starts the session with the dialplan destination's ring time
        /// and the route's session IDs. The local extension is told of the call, and the leg
        /// answers Ringing, only after the session has started.
        /// </summary>
        private void StartVirtualSession(ISessionCall caller, IExtensionBase extension, RoutingResult result, RouteParams routeParams)
        {
            DialParameters dialParams = new DialParameters(result.CalleeDialInfo);

            IPBXSessionCall calledExtensionLine = callFactory.CreateOutgoingServerCall(result.DestinationExtension, dialParams);
            // No leg means no session; the caller is disconnected with the route's current error.
            if (calledExtensionLine == null)
            {
                DisconnectIncomingCall(caller, routeParams);
                return;
            }

            // The dialplan provider may choose a different mode for this caller and callee pair;
            // the manager's mode is only its fallback.
            SessionMode sMode = DialplanProvider.GetSessionMode(caller, calledExtensionLine, this.SessionMode);
            CreateAndStartSession(caller, calledExtensionLine, sMode, result.DialplanDestination.RingTime, routeParams.SessionIds);

            // Destinations that are not IExtension still get a session, but no OnCalled
            // notification and no Ringing response.
            IExtension localExtension = extension as IExtension;
            if (localExtension != null)
            {
                IncomingCallParams incomingCallParams = IncomingCallParams.FromRouteInfo(result, routeParams);
                incomingCallParams.AdditionalParameters = result.DialplanDestination.AdditionalParameters;
                // The extension is offered the media types the caller currently has active.
                incomingCallParams.SupportedMediaTypes = caller.MediaDescription.ActiveMediaTypes;

                localExtension.OnCalled(calledExtensionLine, incomingCallParams);
                calledExtensionLine.Respond(ResponseCodes.Ringing);
            }
        }

        /// <summary>
        /// Entry point for a new call. PreRouteCall ends processing for a null caller or a call
        /// already handled by the call filter. The call is marked incoming so that a routing
        /// failure produces an error session, not a bare response.
        /// </summary>
        public void RouteCall(ISessionCall caller)
        {
            if (PreRouteCall(caller))
                return;

            RouteParams routeParams = RouteParams.FromSIPCall(caller);
            routeParams.IsIncomingCall = true;

            OzLogger.Log(LogSource, LogLevel.Debug, "[Call router]",
                "-------------[" + caller.CallID + "]------------\r\n"
                + "New call created by " + caller.ToString() + "; " +
                routeParams.ToString());

            RouteCall(caller, routeParams);
        }
        /// <summary>
        /// Shared by every routing path that goes through the dialplan: first routes, reroutes
        /// after failure, redirections and blind transfers. Only a route without session IDs gets a
        /// freshly generated ID. The other paths pass their own IDs.
        /// </summary>
        protected virtual void RouteCall(ISessionCall caller, RouteParams routeParams)
        {
            if (routeParams.SessionIds == null)
            {
                string sessionId = UniqueIdGenerator.GenerateId();
                routeParams.SessionIds = new SessionIds(sessionId);
            }

            // A new router is built per route, so changes to DefaultRingTime or DialplanProvider
            // take effect on the next call.
            CallRouter router = new CallRouter(DefaultRingTime, routingContainer, DialplanProvider);
            RoutingResult result = router.Route(routeParams);

            OzLogger.Log(LogSource, LogLevel.Debug, "[Call router] Routing result for call ID:"
                + caller.CallID + "; " + result.ToString());

            // The result is handled with the router's LastRouteParams, not the params passed in,
            // so the error and session IDs used below come from the router.
            ProcessRoutingResult(caller, result, router.LastRouteParams);
        }

        private void ProcessRoutingResult(ISessionCall caller, RoutingResult result, RouteParams lastRouteParams)
        {
            // A route error set by the router is kept. Otherwise a default is filled in:
            // ExtensionNotFound gives 404 Not Found, and ExtensionNotAvailable gives 480
            // Temporarily Unavailable. Unknown statuses disconnect with whatever error is already
            // present.
            switch (result.Status)
            {
                case RoutingResultStatus.Connect:
                    StartSession(caller, result, lastRouteParams);
                    break;
                case RoutingResultStatus.ExtensionNotFound:
                    OzLogger.Log(LogSource, LogLevel.Debug, "[Call router] Disconnecting call. Extension not found. Call ID:" + caller.CallID + ";");
                    if (lastRouteParams.Error == null)
                        lastRouteParams.Error = new RoutingErrorResponse(ResponseCodes.NotFound);
                    DisconnectIncomingCall(caller, lastRouteParams);
                    break;
                case RoutingResultStatus.ExtensionNotAvailable:
                    OzLogger.Log(LogSource, LogLevel.Debug, "[Call router] Disconnecting call. Extension not available. Call ID:" + caller.CallID + ";");
                    if (lastRouteParams.Error == null)
                        lastRouteParams.Error = new RoutingErrorResponse(ResponseCodes.TemporarilyUnavailable);
                    DisconnectIncomingCall(caller, lastRouteParams);
                    break;
                case RoutingResultStatus.Redirection:
                    OzLogger.Log(LogSource, LogLevel.Debug, "[Call router] Redirecting call. Call ID:" + caller.CallID + ";");
                    RedirectDestination redirectDest = result.DialplanResult as RedirectDestination;
                    DisconnectRedirection(caller, lastRouteParams,redirectDest);
                    break;
                case RoutingResultStatus.Reject:
                    OzLogger.Log(LogSource, LogLevel.Debug, "[Call router] Rejecting call. Call ID:" + caller.CallID + ";");
                    RejectDestination disconnect = result.DialplanResult as RejectDestination;
                    DisconnectForceReject(caller, lastRouteParams,disconnect);
                    break;
                default:
                    OzLogger.Log(LogSource, LogLevel.Debug, "[Call router] Disconnecting call. General error. Call ID:" + caller.CallID + ";");
                    DisconnectIncomingCall(caller, lastRouteParams);
                    break;
            }
        }
        /// <summary>
        /// Create an error session is needed to generate all call events (closed, created, etc...)
        /// </summary>
        CallSession CreateErrorSession(ISessionCall caller, RouteParams routeParams)
        {
            // The error session pairs the caller with a placeholder NotFoundExtension leg named
            // after the dialed number. It uses ForceP2P and a 60 second ring time and raises
            // SessionCreated. Only Closed is subscribed: the session is not added to the container
            // and gets no state or transfer handling. Callers start it with an error or a
            // redirection.
            NotFoundExtension errorExtension = new NotFoundExtension(routeParams.DialInfo.Dialed);
            DialParameters dialParams = new DialParameters(routeParams.DialInfo);

            IPBXSessionCall line = callFactory.CreateOutgoingServerCall(errorExtension, dialParams);

            CallSession session = sessionFactory.CreateSession(caller, line, SessionMode.ForceP2P,
                routeParams.SessionIds, 60);
            OnSessionCreated(session);

            // Session_Closed unsubscribes itself, which makes SessionClosed fire for this error
            // session.
            session.Closed += Session_Closed;

            return session;
        }

        /// <summary>
        /// Reroutes the session's caller to the redirection target as a new incoming route in the
        /// Calling state. The master and parent session IDs are kept, and the session slot is left
        /// null. With no redirection info, the caller is disconnected with 480 Temporarily
        /// Unavailable.
        /// </summary>
        private void PerformRedirection(CallSession session, RedirectionInfo redirectionInfo)
        {
            LogManager.LogWithCode(logger, 83519, session.SessionID, redirectionInfo);

            RouteParams newRouteParams = RouteParams.FromSIPCall(session.Caller);
            newRouteParams.SessionIds = new SessionIds(session.MasterSessionID, session.ParentSessionID, null);
            newRouteParams.RouteState = RoutingState.Calling;
            newRouteParams.IsIncomingCall = true;

            if (redirectionInfo == null)
            {
                newRouteParams.Error = new RoutingErrorResponse(ResponseCodes.TemporarilyUnavailable);
                DisconnectIncomingCall(session.Caller, newRouteParams);
                return;
            }

            // This is the error the caller gets if the route to the target fails and the router
            // sets no other error.
            newRouteParams.Error = new RoutingErrorResponse(ResponseCodes.BusyHere);

            newRouteParams.Dialed = new Destination(ExDialInfo.Create(redirectionInfo.Target,
                redirectionInfo.TargetSIPAddress));

            // The callee that redirected is added to the pre-existing route set with its dial info
            // before routing again.
            newRouteParams.PreExistingRouteSet.Add(
                new Destination(session.Callee.Owner.ExtensionID) { DialInfo = session.Callee.DialInfo });

            RouteCall(session.Caller, newRouteParams);
        }

        /// <summary>
        /// Handles a blind transfer request. It is rejected if the target is missing, or has
        /// neither a number nor a SIP address, or the transfer filter refuses it, or no dial info
        /// can be built. Otherwise it is accepted, the matching transferring sessions are told
        /// Trying, and the transferee is routed as a new call to the target.
        /// </summary>
        private void PerformBlindTransfer(object sender, SessionBlindTransferEventArgs e)
        {
            CallSession currentSession = (CallSession)sender;

            if (e.Target == null)
            {
                currentSession.RejectTransfer();
                return;
            }

            if (string.IsNullOrEmpty(e.Target.Target) && e.Target.TargetSIPAddress == null)
            {
                currentSession.RejectTransfer();
                return;
            }

            ILog sessionLogger = LogManager.GetLogger(string.Format("{0}.{1}", "PBX.Session",
                currentSession.SessionID));

            LogManager.LogWithCode(logger, 83518, currentSession.SessionID,
                e.Transferor.Owner.ExtensionID, e.Transferee.Owner.ExtensionID, e.Target);

            if (callManagerExtensions.TransferFilter != null &&
                !callManagerExtensions.TransferFilter.IsBlindTransferAllowed(currentSession, e))
            {
                LogManager.LogWithCode(sessionLogger, 83515);
                currentSession.RejectTransfer();
                return;
            }

            var info = e.GetDialInfo();
            if (info == null)
            {
                currentSession.RejectTransfer();
                return;
            }

            // The transfer is accepted only after every check has passed. How the new route ends
            // is reported later through NotifyTransferState or NotifyError.
            currentSession.AcceptTransfer();

            NotifyTransferState(currentSession, TransferState.Trying);

            RouteParams routeParams = new RouteParams();
            routeParams.Dialed = new Destination(info);
            routeParams.RouteState = RoutingState.Calling;
            // The new route keeps the master session ID and carries the current session's ID,
            // tying the transferee's new session to this one.
            routeParams.SessionIds = new SessionIds(currentSession.MasterSessionID,
                null, null, currentSession.SessionID, null);
            routeParams.SourceExtension = e.Transferor.Owner;
            routeParams.SourceInitialDialInfo = info;
            routeParams.Transferee = e.Transferee;

            RouteCall(e.Transferee, routeParams);
        }

        /// <summary>
        /// InCall reports Completed to the transferring sessions of this caller and callee pair. An
        /// ended session is removed; attended-transfer failures then close related sessions.
        /// Normal, transfer, aborted and cancelled ends stop there. Any other end reroutes the
        /// caller. For example, Busy routes again with RoutingState.Busy and the session's status
        /// code as error. Redirected goes to PerformRedirection instead.
        /// </summary>
        private void SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            CallSession currentSession = (CallSession)sender;

            if (currentSession.SessionState == SessionState.InCall)
            {
                // label TransferState.Completed

                NotifyTransferState(currentSession, TransferState.Completed);
                return;
            }

            // Anything not ended and not InCall, such as ringing, needs no action here.
            if (SessionStateEx.IsSessionEnded(currentSession.SessionState))
            {
                RemoveSession(currentSession);

                if (e.SessionState == SessionState.CalleeHungUp &&
                    currentSession.Transfer != null &&
                    currentSession.Transfer.TransferType == TransferType.AttendedTransfer)
                {
                    // label HandleHangupAfterTrying
                    // close other sessions if callee hangs up if the session is for attended transfer
                    //    all other sessions and notify transferor that the transfer is failed

                    CloseAllSessions(currentSession);
                }

                // An error end of a session that was itself created by an attended transfer closes
                // the related sessions and is not rerouted.
                if (SessionStateEx.IsSessionEndedWithError(e.SessionState) &&
                    currentSession.SessionCreationMode == SessionCreationMode.AttendedTransfer)
                {
                    CloseAllSessions(currentSession);
                    return;
                }

                // A normally completed or transferred session needs no rerouting.
                if (SessionStateEx.IsCompleted(currentSession.SessionState) ||
                    SessionStateEx.IsTransferEnded(currentSession.SessionState) ||
                    currentSession.SessionState == SessionState.Aborted)
                    return;

                // SessionState.Cancelled may happen in SayUntilStopped.
                // The call with SayUntilStopped might be hung up because of the caller's reason.
                // It doesn't mean that the call has failed, just it has to be disconnected.
                if (e.SessionState == SessionState.Cancelled)
                {
                    return;
                }

                // Error is kept for every ended state not listed in the switch below.
                RoutingState routingState = RoutingState.Error;

                // The session's final status code and reason become the route error. It is what
                // the caller receives if no further destination answers.
                RoutingErrorResponse lastError = new RoutingErrorResponse(e.StatusCode, e.ReasonPhrase);

                SessionIds sessionIds = new SessionIds(currentSession.MasterSessionID, currentSession.ParentSessionID,
                    null);

                switch (e.SessionState)
                {
                    case SessionState.Redirected:
                        PerformRedirection(currentSession, currentSession.RedirectionInfo);
                        return;
                    case SessionState.NotFound:
                        routingState = RoutingState.NotFound;
                        break;
                    case SessionState.Busy:
                        routingState = RoutingState.Busy;
                        break;
                    case SessionState.NotAnswered:
                        routingState = RoutingState.NoAnswer;
                        break;
                }

                LogManager.LogWithCode(logger, 83522, currentSession.SessionID);

                // The failed callee becomes the previous dialed destination and also joins the
                // pre-existing route set.
                Destination prevRouteDest = new Destination(currentSession.Callee.Owner.ExtensionID)
                {
                    DialInfo = currentSession.Callee.DialInfo
                };

                RouteParams routeParams = RouteParams.FromSIPCall(currentSession.Caller);
                routeParams.SessionIds = sessionIds;
                routeParams.RouteState = routingState;
                routeParams.Error = lastError;
                routeParams.PrevDialedDestination = prevRouteDest;
                routeParams.PreExistingRouteSet.Add(prevRouteDest);
                RouteCall(currentSession.Caller, routeParams);
            }
        }

        /// <summary>
        /// Reports Failed to the transferring sessions of this session's pair. It then removes from
        /// the container every internal session of this session's caller call ID. Removal
        /// unsubscribes the manager's handlers but does not itself hang up any call.
        /// </summary>
        void CloseAllSessions(CallSession mainSession)
        {
            NotifyTransferState(mainSession, TransferState.Failed);

            var sessions = sessionContainer.GetInternalSessions(mainSession.CallerInfo.CallID);
            foreach (var session in sessions)
            {
                RemoveSession(session);
            }
        }

        /// <summary>
        /// The session is unsubscribed and removed before counting, so the counts below reflect
        /// other sessions. A caller or callee call is dropped from the call container only when no
        /// active session still uses its call ID on either side. For example, a caller that is
        /// still in a second session keeps its entry.
        /// </summary>
        private void RemoveSession(CallSession session)
        {
            UnsubscribeSessionEvents(session);
            sessionContainer.TryRemoveSession(session);

            int sessionCount1 =
                sessionContainer.ActiveSessions.Count(
                    sess =>
                        sess.CallerInfo.CallID == session.Caller.CallID ||
                        sess.CalleeInfo.CallID == session.Caller.CallID);

            if (sessionCount1 == 0)
                callContainer.RemoveSIPCall(session.Caller);

            int sessionCount2 =
                sessionContainer.ActiveSessions.Count(
                    sess =>
                        sess.CallerInfo.CallID == session.Callee.CallID ||
                        sess.CalleeInfo.CallID == session.Callee.CallID);

            if (sessionCount2 == 0)
                callContainer.RemoveSIPCall(session.Callee);
        }

        /// <summary>
        /// The handler detaches itself, so it runs once per subscription. UnsubscribeSessionEvents
        /// leaves it attached, so sessions removed from the container still raise SessionClosed
        /// when they close.
        /// </summary>
        void Session_Closed(object sender, EventArgs e)
        {
            CallSession session = sender as CallSession;

            session.Closed -= Session_Closed;
            OnSessionClosed(session);
        }

        public event EventHandler<Media.VoIPEventArgs<ISession>> SessionClosed;

        void OnSessionClosed(CallSession session)
        {
            if (SessionClosed != null)
                SessionClosed(this, new Media.VoIPEventArgs<ISession>(session));
        }

        /// <summary>
        /// Handles an attended transfer request. If the filter allows it, the transfer is accepted
        /// and this session alone is told Trying and, on failure, Failed. The target call's
        /// internal session is then looked up. If both sessions are already Transferring, the new
        /// session starts at once; otherwise a PendingAttendedTransfer waits for Ready.
        /// </summary>
        private void PerformAttendedTransfer(object sender, SessionAttendedTransferEventArgs e)
        {
            CallSession currentSession = (CallSession)sender;

            ILog sessionLogger = LogManager.GetLogger(string.Format("{0}.{1}", "PBX.Session",
                currentSession.SessionID));

            LogManager.LogWithCode(logger, 83517, currentSession.SessionID, e.Transferor.Owner.ExtensionID,
                e.Transferee.Owner.ExtensionID, e.Target.Owner.ExtensionID);

            if (callManagerExtensions.TransferFilter != null &&
                !callManagerExtensions.TransferFilter.IsAttendedTransferAllowed(currentSession, e))
            {
                LogManager.LogWithCode(sessionLogger, 83516);
                currentSession.RejectTransfer();
                return;
            }

            // label transferFilter

            currentSession.AcceptTransfer();

            currentSession.NotifyTransferState(TransferState.Trying);

            CallSession targetSession = sessionContainer.GetInternalSession(e.Target);

            // Without a session for the target call there is nothing to join, so only this session
            // is told Failed.
            if (targetSession == null)
            {
                currentSession.NotifyTransferState(TransferState.Failed);
                return;
            }

            if (currentSession.SessionState == SessionState.Transferring &&
                targetSession.SessionState == SessionState.Transferring)
            {
                // label portTransferNoWait
                StartAttendedSession(currentSession, targetSession, e);
                return;
            }

            // The pending transfer keeps both sessions and the request arguments, so the Ready
            // handler can start the session later.
            PendingAttendedTransfer pendingTransfer =
                new PendingAttendedTransfer(currentSession, targetSession, e);

            pendingAttendedTransfers.Add(pendingTransfer);
            pendingTransfer.Ready += pendingAttendedTransfer_Ready;
        }

        /// <summary>
        /// Detaches and removes the pending transfer on every Ready event. A false result ends it
        /// without starting a session.
        /// </summary>
        private void pendingAttendedTransfer_Ready(object sender, GenericEventArgs<bool> e)
        {
            PendingAttendedTransfer pendingTransfer = sender as PendingAttendedTransfer;
            pendingTransfer.Ready -= pendingAttendedTransfer_Ready;

            pendingAttendedTransfers.Remove(pendingTransfer);

            if (!e.Item)
                return; // not ready because of a timeout

            // label portTransferWaitOneLeg
            StartAttendedSession(pendingTransfer.TransferorSession,
                pendingTransfer.TransfereeSession, pendingTransfer.Transfer);
        }

        /// <summary>
        /// Creates the new session from the transferee and target legs of the request, with the
        /// manager's default mode and ring time. Its session IDs carry the transferor's master ID
        /// plus both sessions' IDs.
        /// </summary>
        private void StartAttendedSession(CallSession transferorSession,
            CallSession transfereeSession, SessionAttendedTransferEventArgs e)
        {
            var sessionIds = new SessionIds(transferorSession.MasterSessionID, null, null,
                transferorSession.SessionID, transfereeSession.SessionID);

            CreateAndStartSession(e.Transferee, e.Target, SessionMode, DefaultRingTime, sessionIds);
        }

        /// <summary>
        /// Resolves the caller and callee call IDs of the given session and notifies the matching
        /// transferring sessions.
        /// </summary>
        private void NotifyTransferState(CallSession attendedSession, TransferState transferState)
        {
            string callerCallID = attendedSession.CallerInfo.CallID;
            string calleeCallId = attendedSession.CalleeInfo.CallID;
            NotifyTransferState(attendedSession.SessionID, callerCallID, calleeCallId, transferState);
        }

        /// <summary>
        /// Notifies every transferring session the container finds for the call IDs; calleeCallID
        /// may be null, as passed from NotifyError. More than one match is logged with the count.
        /// </summary>
        private void NotifyTransferState(string sessionID, string callerCallID, string calleeCallID, TransferState transferState)
        {
            ILog sessionLogger = LogManager.GetLogger(string.Format("{0}.{1}", "PBX.Session",
                sessionID));

            List<CallSession> sessionsList = sessionContainer.GetTransferringSessions(callerCallID, calleeCallID).ToList();

            if (sessionsList.Count > 1)
            {
                LogManager.LogWithCode(sessionLogger, 83514, sessionsList.Count);
            }

            foreach (CallSession foundSession in sessionsList)
            {
                if (foundSession != null)
                    foundSession.NotifyTransferState(transferState);
            }
        }

        #endregion

        #region RouteCall additional methods

        /// <summary>
        /// Check if the routing process can be continued. Create temporary error call on failure 
        /// </summary>
        /// <returns>True if no call routing can be done. False otherwise.</returns>
        bool PreRouteCall(ISessionCall caller)
        {
            if (caller == null)
                return true;

            // A filtered call has already been given a session or a Busy Here response, so routing
            // stops.
            if (IsLicenseNotActivated_CreateFilteredCall(caller))
                return true;

            return false;
        }
        /// <summary>
        /// Handling and creating SIP sessions.
        /// </summary>
        void StartSIPSession(ISessionCall caller, IPBXSIPClient sipExtension, RoutingResult result, RouteParams routeParams)
        {
            // Creates an outgoing SIP leg to the registered client. If none can be made, the
            // caller is disconnected with the route's current error.
            DialParameters dialParams = new DialParameters(result.CalleeDialInfo);
            ISessionCall calledExtensionLine = callFactory.CreateOutgoingSIPCall(sipExtension, dialParams);

            if (calledExtensionLine == null)
            {
                OzLogger.Log(LogSource, LogLevel.Debug, "[Call router] Disconnection session. Could not find called extension. Call ID:" + caller.CallID + ";");
                DisconnectIncomingCall(caller, routeParams);
                return;
            }
            // Unlike the virtual path, the extension is told of the call before the session is
            // created.
            sipExtension.OnCalled(calledExtensionLine, caller);

            // decide create p2p or hybrid call's session
            SessionMode sMode = DialplanProvider.GetSessionMode(caller, calledExtensionLine, this.SessionMode);

            OzLogger.Log(LogSource, LogLevel.Debug, "[Call router] Connecting extensions (" + OzA_NiceTypeName.Get(sMode) + "): "
                + caller.ToString() + " -> " + calledExtensionLine.ToString()
                + " . Call ID:" + caller.CallID + ";");
            CreateAndStartSession(caller, calledExtensionLine, sMode, result.DialplanDestination.RingTime, routeParams.SessionIds);
        }
        /// <summary>
        /// Handling redirection. (may be updated with transfer-type redirections)
        /// </summary>
        void DisconnectRedirection(ISessionCall caller, RouteParams routeParams, RedirectDestination redirectDest)
        {
            // The error session sends the redirection with the dialplan's reason phrase. If no
            // session is created, nothing is sent.
            CallSession session = CreateErrorSession(caller, routeParams);
            if (session != null)
            {
                session.StartWithRedirection(redirectDest.RedirectionInfo, redirectDest.ReasonPhrase);
                return;
            }
        }

        void DisconnectForceReject(ISessionCall caller, RouteParams routeParams, RejectDestination disconnectParams)
        {
            // A positive status code from the reject destination replaces any route error. For
            // example, 603 with its reason is sent as 603. With code 0, an existing error is kept,
            // and otherwise 486 Busy Here is used.
            if (disconnectParams.StatusCode > 0)
                routeParams.Error = new RoutingErrorResponse(disconnectParams.StatusCode, disconnectParams.ReasonPhrase);
            else if (routeParams.Error == null)
                routeParams.Error = new RoutingErrorResponse(ResponseCodes.BusyHere);

            DisconnectIncomingCall(caller, routeParams);
        }
        private void DisconnectIncomingCall(ISessionCall caller, RouteParams routeParams)
        {
            /* DOCLINE 
             * label DisconnectIncomingCall
             * If ringing or setup state sendEr response. Create call with error event if necessary
             */
            if (routeParams.IsTransferredCall)
            {
                NotifyError(caller, routeParams.Error, routeParams.SessionIds.SessionId);
                return;
            }

            if (routeParams.IsIncomingCall)
            {
                // Incoming calls get an error session so the usual created and closed events fire.
                // The session sends the error response itself; a missing error is Not Found, as
                // in SendErrorResponseToCaller.
                if (routeParams.Error == null)
                    routeParams.Error = new RoutingErrorResponse(ResponseCodes.NotFound);
                CallSession session = CreateErrorSession(caller, routeParams);
                if (session != null)
                {
                    session.StartWithError(routeParams.Error.ToInviteResponseArgs());
                    NotifyError(caller, routeParams.Error, routeParams.SessionIds.SessionId);
                    return;
                }
            }

            // Reached by calls that are neither incoming nor transferred, and by incoming calls
            // whose error session could not be created.
            SendErrorResponseToCaller(caller, routeParams);
        }


        void SendErrorResponseToCaller(ISessionCall caller, RouteParams routeParams)
        {
            // label SendErrorResponseToCaller
            if (routeParams.RouteState == RoutingState.NoAnswer)
            {
                routeParams.Error = new RoutingErrorResponse(ResponseCodes.TemporarilyUnavailable);
            }
            if (routeParams.Error == null)
            {
                routeParams.Error = new RoutingErrorResponse(ResponseCodes.NotFound);
            }
            
            InviteResponseArgs responseArgs = routeParams.Error.ToInviteResponseArgs();

            // The response is sent only while the caller's INVITE is still in setup or ringing.
            // Otherwise only NotifyError runs.
            if (CallStateEx.IsInSetupCall(caller.CallState) || CallStateEx.IsRinging(caller.CallState))
            {
                caller.Invite.SendResponse(responseArgs);
            }

            NotifyError(caller, routeParams.Error, routeParams.SessionIds.SessionId);
        }

        private void NotifyError(ISessionCall caller, RoutingErrorResponse error, string sessionId)
        {
            // A null error means there is nothing to report, and no BYE is sent.
            if (error == null)
                return;

            // The error's status code is mapped to a transfer state and reported to the
            // transferring sessions that match the caller's call ID.
            TransferState transferState = TransferStateEx.FromStatusCode(error.StatusCode);

            NotifyTransferState(sessionId,
                caller.CallID, null,
                transferState);

            CallSession[] sessions = sessionContainer.GetInternalSessions(caller).ToArray();

            // A caller left with no internal sessions is hung up with a BYE.
            if (!sessions.Any())
            {
                caller.Bye.SendBye();
            }
        }
        #endregion

        #region interface ICallManager

        public virtual IDialplanProvider DialplanProvider
        {
            get
            {
                return dialplanProvider;
            }
            set
            {
                // Null resets the field to a DefaultDialplanProvider, so the getter never returns
                // null after a set. Both branches log the provider name and hash code.
                if (value == null)
                {
                    dialplanProvider = new DefaultDialplanProvider();
                    LogManager.LogWithCode(logger, 83502, dialplanProvider.Name, dialplanProvider.GetHashCode());
                    return;
                }
                dialplanProvider = value;
                LogManager.LogWithCode(logger, 83502, value.Name, value.GetHashCode());
            }
        }

        public virtual int DefaultRingTime
        {
            get
            {
                return defaultRingTime;
            }
            set
            {
                // No range check is made; the value is logged to both loggers.
                defaultRingTime = value;
                LogManager.LogWithCode(logger, 83501, value);
                OzLogger.Log(LogSource, LogLevel.Debug, "Default ring time: " + value.ToString());
            }
        }

        public virtual SessionMode SessionMode
        {
            get
            {
                return sessionMode;
            }
            set
            {
                sessionMode = value;
                LogManager.LogWithCode(logger, 83500, value);
                OzLogger.Log(LogSource, LogLevel.Debug, "Default session mode: " + value.ToString());
            }
        }

        /// <summary>
        /// Exposes the PBX session container only through the narrower ISessionContainer interface.
        /// </summary>
        public virtual ISessionContainer SessionContainer { get { return sessionContainer; } }

        #endregion

        #region public methods

        public void RouteCall(IBaseCall caller)
        {
            // Only ISessionCall instances can be routed. Other IBaseCall types throw VoIPException
            // with code 10100 in each of these overloads.
            ISessionCall sessCall = caller as ISessionCall;
            if (sessCall == null)
                throw new VoIPException(10100, "Caller cannot start session calls.", null);

            RouteCall(sessCall);
        }
        public void RouteCall(IBaseCall caller, Destination destination)
        {
            ISessionCall sessCall = caller as ISessionCall;
            if (sessCall == null)
                throw new VoIPException(10100, "Caller cannot start session calls.", null);

            RouteCall(sessCall, destination);
        }
        public void RouteSessionCall(IBaseCall caller, string masterSessionId, string parentSessionId, string sessionId)
        {
            ISessionCall sessCall = caller as ISessionCall;
            if (sessCall == null)
                throw new VoIPException(10100, "Caller cannot start session calls.", null);

            RouteSessionCall(sessCall, masterSessionId, parentSessionId, sessionId);
        }

        public virtual void RouteCall(ISessionCall caller, Destination destination)
        {
            if (PreRouteCall(caller))
                return;

            RouteParams routeParams = RouteParams.FromSIPCall(caller);
            routeParams.IsIncomingCall = true;
            // The destination is given to the router directly and the dialplan is skipped. The
            // routing result is processed afterwards.
            routeParams.PreExistingRouteSet.Add(destination);
            // Session IDs are generated here, since this path does not go through
            // RouteCall(caller, routeParams).
            if (routeParams.SessionIds == null)
                routeParams.SessionIds = new SessionIds(UniqueIdGenerator.GenerateId());

            CallRouter router = new CallRouter(DefaultRingTime, routingContainer, DialplanProvider);
            RoutingResult result = router.RouteWithoutDialplan(routeParams, destination);
            // The result is handled with the params passed in, because RouteWithoutDialplan does
            // not go through LastRouteParams.
            ProcessRoutingResult(caller, result, routeParams);
        }
        public void RouteSessionCall(ISessionCall caller, string masterSessionId, string parentSessionId, string sessionId)
        {
            if (PreRouteCall(caller))
                return;

            RouteParams routeParams = RouteParams.FromSIPCall(caller);
            routeParams.IsIncomingCall = true;
            // The caller-supplied IDs are set here, so no new session ID is generated during
            // routing.
            routeParams.SessionIds = new SessionIds(masterSessionId, parentSessionId, sessionId);

            RouteCall(caller, routeParams);
        }

        public List<Destination> GetRoutingHistory(string callID)
        {
            // Returns the routing history kept by the shared RoutingHistory for the call ID.
            return routingHistory.GetRoutingHistory(callID);
        }

        #endregion

        #region sessions and calls functions

        /// <summary>
        /// This property contains all sessions that are currently in-call, hanging up,
        /// transferring or receiving queued audio.
        /// </summary>
        public IEnumerable<ISession> ActiveSessions { get { return sessionContainer.ActiveSessions; } }
        /// <returns>Returns true if the session was successfully created.</returns>
        public bool CreateAndStartSession(ISessionCall caller, ISessionCall callee, SessionMode sMode, int ringTime,
            SessionIds sessionIds = null)
        {
            // A LicenseExtension callee is started without entering the container. It then gets no
            // event subscription, no SessionCreated event and no call-container entry. Other
            // sessions start only if the container accepts them, and the return value reports
            // that.
            CallSession session = sessionFactory.CreateSession(caller, callee, sMode, sessionIds, ringTime);

            if (callee.Owner is LicenseExtension)
            {
                // if callee is license extension, start session without others
                session.Start();
                return true;
            }

            bool added = AddSession(session);
            if (added)
                session.Start();

            return added;
        }

        bool AddSession(CallSession session)
        {
            // Subscriptions, call registration and SessionCreated happen only after the container
            // accepts the session. A rejected session is left untouched and is never started.
            if (sessionContainer.TryAddSession(session))
            {
                SubscribeSessionEvents(session);
                
                callContainer.AddSIPCall(session.Caller);
                callContainer.AddSIPCall(session.Callee);
                OnSessionCreated(session);
                return true;
            }
            return false;
        }

        private void SubscribeSessionEvents(CallSession session)
        {
            session.SessionStateChanged += SessionStateChanged;
            session.AttendedTransferRequest += PerformAttendedTransfer;
            session.BlindTransferRequest += PerformBlindTransfer;
            // Closed is attached here but not detached in UnsubscribeSessionEvents; Session_Closed
            // removes it itself.
            session.Closed += Session_Closed;
        }

        private void UnsubscribeSessionEvents(CallSession session)
        {
            session.SessionStateChanged -= SessionStateChanged;
            session.AttendedTransferRequest -= PerformAttendedTransfer;
            session.BlindTransferRequest -= PerformBlindTransfer;
        }

        internal CallSession SessionExists(ISession session)
        {
            // Returns the container's CallSession matching the given session.
            return sessionContainer.Exists(session);
        }
  

        public event EventHandler<Media.VoIPEventArgs<ISession>> SessionCreated;

        /// <summary>
        /// Raised for sessions added through AddSession and for error sessions, not for
        /// LicenseExtension sessions.
        /// </summary>
        void OnSessionCreated(CallSession session)
        {
            if (SessionCreated != null)
                SessionCreated(this, new Media.VoIPEventArgs<ISession>(session));
        }

        #endregion

        #region construction

        public CallManager(DependencyContainer container)
        {
            // Services are resolved from the container. The dialplan provider is set on the field
            // directly, so it is not logged. The logger and LogSource are set before
            // DefaultRingTime and SessionMode go through their setters, because those setters log
            // with both.
            this.routingHistory = container.Resolve<RoutingHistory>();
            this.sessionContainer = container.Resolve<ISessionContainerPbx>();
            this.routingContainer = container.Resolve<IRoutingContainer>();
            this.sessionFactory = container.Resolve<SessionFactory>();
            this.callManagerExtensions = container.Resolve<ICallManagerExtensions>();
            this.dialplanProvider = new DefaultDialplanProvider();
            this.callContainer = container.Resolve<SessionCallContainer>();
            this.callFactory = container.Resolve<IPBXOutgoingCallFactory>();
            this.pendingAttendedTransfers = new List<PendingAttendedTransfer>();
            this.logger = LogManager.GetLogger("PBX.CallManager");
            LogSource = OzLogSource.Create("PBX.CallManager");
            DefaultRingTime = 60;
            SessionMode = SessionMode.ForceP2P;
        }

        #endregion
    }
}
