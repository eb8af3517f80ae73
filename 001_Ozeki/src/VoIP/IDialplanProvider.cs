namespace Ozeki.VoIP
{
    /// <summary>
    /// A named dial plan that turns routing information into a destination and chooses a session
    /// mode.
    /// </summary>
    public interface IDialplanProvider
    {
        string Name { get; }
        
        /// <summary>
        /// Gets the destination for a given call. 
        /// Specifies how to route calls for this manager.
        /// </summary>
        /// <param name="routeInfo">The routing information of the call.</param>
        /// <returns>The dialplan result.</returns>
        IDialplanResult GetDestination(RouteInfo routeInfo);

        /// <summary>
        /// Gets the session mode for a given call.
        /// </summary>
        /// <returns>Session mode result.</returns>
        SessionMode GetSessionMode(IBaseCall caller, IBaseCall callee, SessionMode defaultSessionMode);
    }
}
