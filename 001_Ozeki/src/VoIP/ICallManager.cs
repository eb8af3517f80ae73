/*
 * Routes calls into sessions using a settable dialplan provider, default ring time and session
 * mode, lists the active sessions, and raises events as sessions are created and closed.
 */
namespace Ozeki.VoIP
{
    using System;
    using System.Collections.Generic;
    using Ozeki.Media;

    public interface ICallManager
    {
        IDialplanProvider DialplanProvider { get; set; }

        int DefaultRingTime { get; set; }

        SessionMode SessionMode { get; set; }

        IEnumerable<ISession> ActiveSessions { get; }

        ISessionContainer SessionContainer { get; }
        
        event EventHandler<VoIPEventArgs<ISession>> SessionCreated;
        event EventHandler<VoIPEventArgs<ISession>> SessionClosed;

        void RouteCall(IBaseCall caller);

        void RouteCall(ISessionCall caller);

        void RouteCall(IBaseCall caller, Destination destination);

        /// <summary>
        /// Routes a call into a session hierarchy named by master, parent and own session IDs.
        /// </summary>
        void RouteSessionCall(IBaseCall caller, string masterSessionID, string parentSessionID, string sessionId);

        /// <summary>
        /// Returns the list of destinations recorded for one call ID.
        /// </summary>
        List<Destination> GetRoutingHistory(string callID);
    }
}
