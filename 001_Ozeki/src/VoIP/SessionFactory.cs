/*
 * Builds CallSession objects from services resolved once out of a DependencyContainer, giving each
 * session a fresh SessionDependencies bundle. The four-argument CreateSession also subscribes to
 * the session's state changes and adds the session to the shared container. When that session
 * reaches an ended state, the handler unsubscribes and removes it again. The other overload leaves
 * registration to its caller.
 */
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class SessionFactory : ISessionFactory
    {
        #region Fields

        private ISessionContainerPbx _sessionContainer;
        private IPBXLocalCallFactory _pbxCallFactory;
        private RelayPBXCallContainer _relayCallContainer;

        #endregion

        #region Constructors

        public SessionFactory(DependencyContainer container)
        {
            _sessionContainer = container.Resolve<ISessionContainerPbx>();
            _pbxCallFactory = container.Resolve<IPBXLocalCallFactory>();
            _relayCallContainer = container.Resolve<RelayPBXCallContainer>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Defaults to forced peer-to-peer mode, no preset session IDs and a ring time of 60.
        /// </summary>
        public CallSession CreateSession(ISessionCall caller, ISessionCall callee, SessionMode mode = SessionMode.ForceP2P, SessionIds sessionIds = null, int ringTime = 60)
        {
            var sessionDependencies = new SessionDependencies(_pbxCallFactory, _sessionContainer, _relayCallContainer);
            return new CallSession(caller, callee, mode, sessionDependencies, ringTime, sessionIds);
        }

        public ISession CreateSession(ISessionCall caller, ISessionCall callee, SessionMode sessionMode, int ringTime)
        {
            var session = CreateSession(caller, callee, sessionMode, null, ringTime);
            // Subscribing before adding puts the handler in place as soon as the session becomes
            // visible in the container.
            session.SessionStateChanged += session_SessionStateChanged;
            _sessionContainer.TryAddSession(session);
            return session;
        }

        #endregion

        #region EventHandlers

        private void session_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            var session = sender as CallSession;
            if (session == null)
                return;

            if(e.SessionState.IsSessionEnded())
            {
                // Unsubscribing stops further state changes of a finished session from reaching
                // this handler and repeating the removal.
                session.SessionStateChanged -= session_SessionStateChanged;
                _sessionContainer.TryRemoveSession(session);
            }
        }

        #endregion
    }
}
