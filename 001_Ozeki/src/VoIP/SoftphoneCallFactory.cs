using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Builds the calls of the softphone. A phone call is a local call (it carries the media the
    /// application hears and speaks) joined by a point-to-point session to the SIP call that
    /// carries it over the line. The SIP call is kept by its dialog ID while the session lasts,
    /// so an INVITE with Replaces finds it.
    /// </summary>
    internal class SoftphoneCallFactory : ISoftphoneCallFactory
    {
        private readonly ILocalCallFactory _localCallFactory;
        private readonly ISIPCallFactory _sipCallFactory;
        private readonly IIDFactory _idFactory;
        private readonly ClientSessionContainer _clientSessions;
        private readonly SessionDependencies _sessionDependencies;
        private readonly ISIPTransportLayer _sipTransportLayer;

        public SoftphoneCallFactory(DependencyContainer container)
        {
            _localCallFactory = container.Resolve<ILocalCallFactory>();
            _sipCallFactory = container.Resolve<ISIPCallFactory>();
            _idFactory = container.Resolve<IIDFactory>();
            _clientSessions = container.Resolve<ClientSessionContainer>();
            _sipTransportLayer = container.Resolve<ISIPTransportLayer>();
            // A softphone relays no media: without a PBX call factory the sessions stay
            // point-to-point.
            _sessionDependencies = new SessionDependencies(null, new SessionContainer(), null);
        }

        /// <summary>
        /// The SIP call goes out over the line; with a remote address (a direct IP call) it is sent
        /// there instead of to the line's server. The session starts when the phone call starts,
        /// and the session then sends the INVITE.
        /// </summary>
        public AbstractLocalCall CreateOutgoingPhoneCall(AbstractPhoneLine line, DialParameters dialParams, string remoteAddress, int remotePort)
        {
            if (dialParams.SRTPMode == null)
                dialParams.SRTPMode = line.Config.SRTPMode;

            AbstractLocalCall localCall = _localCallFactory.CreateOutgoingCall(dialParams, line);
            // The dialed number and the caller ID become addresses at the line's domain.
            dialParams.DialInfo.SetDefaults(line.UAInstance.InstanceInfo.Identity);

            var basicInfo = new SIPCallBasicInfo
            {
                CallID = localCall.CallID,
                FromTag = _idFactory.CreateFromTag(),
                IsIncoming = false,
                Owner = line.UAInstance
            };
            DialInfo dialInfo = dialParams.DialInfo;
            if (!string.IsNullOrEmpty(remoteAddress))
            {
                if (!basicInfo.UpdateInitialOutgoingTransportInfo(remoteAddress, remotePort))
                    return null;
                // The line's local socket is connected to the remote, as for a direct IP message.
                _sipTransportLayer.CreateAndConnectTransport(basicInfo.TransportInfo);
                // A direct IP call dials the number at the remote address.
                dialInfo = new DialInfo(dialInfo.Dialed, dialInfo.CallerDisplay, dialInfo.CallerID, new SIPAddress(dialInfo.Dialed, dialInfo.Dialed, remoteAddress + ":" + remotePort), dialInfo.SIPCallerID);
            }

            SIPCall sipCall = _sipCallFactory.CreateOutgoingCall(line, basicInfo, dialInfo);
            sipCall.DialogIDChanged += (sender, e) => _clientSessions.TryAddSession(sipCall.DialogID, sipCall);

            CallSession session = CreateSession(localCall, sipCall);
            localCall.Starting += (sender, e) => session.Start();
            return localCall;
        }

        /// <summary>
        /// The INVITE of the SIP call reaches the local call through the session, which is started
        /// here.
        /// </summary>
        public AbstractLocalCall CreateIncomingCall(AbstractPhoneLine line, SIPCall caller)
        {
            AbstractLocalCall localCall = _localCallFactory.CreateIncomingCall(caller, line, line.Config.SRTPMode, false);

            JoinIncoming(caller, localCall);
            return localCall;
        }

        /// <summary>
        /// Joins an incoming SIP call to the local call. When an INVITE with Replaces names the
        /// SIP call, its session is closed first (so the BYE to the replaced call does not end the
        /// local call) and the new SIP call is joined in its place.
        /// </summary>
        private void JoinIncoming(SIPCall sipCall, AbstractLocalCall localCall)
        {
            _clientSessions.TryAddSession(sipCall.DialogID, sipCall);
            CallSession session = CreateSession(sipCall, localCall);
            sipCall.Replaced += (sender, newCall) =>
            {
                session.Close();
                JoinIncoming(newCall, localCall);
            };
            session.Start();
        }

        private CallSession CreateSession(ISessionCall caller, ISessionCall callee)
        {
            var session = new CallSession(caller, callee, SessionMode.ForceP2P, _sessionDependencies);
            session.SessionStateChanged += (sender, e) =>
            {
                if (!e.SessionState.IsSessionEnded())
                    return;
                SIPCall sipCall = (caller as SIPCall) ?? (callee as SIPCall);
                if (sipCall.DialogID != null)
                    _clientSessions.TryRemoveSession(sipCall.DialogID);
            };
            return session;
        }
    }
}
