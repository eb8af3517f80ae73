namespace Ozeki.VoIP
{
    /// <summary>
    /// Log codes of the call router and of the session's event handling, with the messages
    /// PBXLogSource registers for them.
    /// </summary>
    public enum PBXMessages
    {
        Router_DialNumberEmpty = 83503,
        Router_MaxDepthReached = 83505,
        Router_StartRoute = 83506,
        Router_CouldNotFindExtension = 83507,
        Router_RejectDp = 83508,
        Router_RoutingLoopDetected = 83509,
        Router_CannotRouteToNullDest = 83510,
        Router_DestinationError = 83511,
        Router_GetDestinationFromDialPlan = 83520,
        Router_NoDestinationReturned = 83521,
        Router_RedirectDestinationPosition = 83523,
        Router_NextRouteDestination = 83524,
        Session_CurrentState = 85051,
        Session_EnterEvents = 85052,
        Session_ExitEvents = 85053
    }
}
