using System;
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
        private readonly SessionContainer _sessions;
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
            _sessions = new SessionContainer();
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

            DialInfo dialInfo = dialParams.DialInfo;
            // A direct IP call dials the number at the remote address.
            if (!string.IsNullOrEmpty(remoteAddress))
                dialInfo = new DialInfo(dialInfo.Dialed, dialInfo.CallerDisplay, dialInfo.CallerID, new SIPAddress(dialInfo.Dialed, dialInfo.Dialed, remoteAddress + ":" + remotePort), dialInfo.SIPCallerID);

            SIPCall sipCall = CreateOutgoingSIPCall(line, localCall.CallID, dialInfo, remoteAddress, remotePort);
            if (sipCall == null)
                return null;

            CallSession session = CreateSession(localCall, sipCall);
            localCall.Starting += (sender, e) => session.Start();
            return localCall;
        }

        /// <summary>
        /// The SIP call that goes out over the line, to the remote address when one is given, and
        /// replacing the dialog when one is given. Null when the remote address cannot be
        /// resolved.
        /// </summary>
        private SIPCall CreateOutgoingSIPCall(AbstractPhoneLine line, string callID, DialInfo dialInfo, string remoteAddress, int remotePort, DialogID replaces = null)
        {
            var basicInfo = new SIPCallBasicInfo
            {
                CallID = callID,
                FromTag = _idFactory.CreateFromTag(),
                IsIncoming = false,
                Owner = line.UAInstance,
                Replaces = replaces
            };
            if (!string.IsNullOrEmpty(remoteAddress))
            {
                if (!basicInfo.UpdateInitialOutgoingTransportInfo(remoteAddress, remotePort))
                    return null;
                // The line's local socket is connected to the remote, as for a direct IP message.
                _sipTransportLayer.CreateAndConnectTransport(basicInfo.TransportInfo);
            }

            SIPCall sipCall = _sipCallFactory.CreateOutgoingCall(line, basicInfo, dialInfo);
            sipCall.DialogIDChanged += (sender, e) => _clientSessions.TryAddSession(sipCall.DialogID, sipCall);
            return sipCall;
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
        /// local call) and the new SIP call takes its place.
        /// </summary>
        private void JoinIncoming(SIPCall sipCall, AbstractLocalCall localCall)
        {
            _clientSessions.TryAddSession(sipCall.DialogID, sipCall);
            CallSession session = CreateSession(sipCall, localCall);
            sipCall.Replaced += (sender, newCall) =>
            {
                session.Close();
                JoinReplacing(newCall, localCall);
            };
            session.Start();
        }

        /// <summary>
        /// The call that replaces the local call's dialog (the last step of an attended transfer)
        /// is answered at once with the local call's media. Once it is in call, the two are joined
        /// as two calls in progress are after a transfer: the session sends each the other's
        /// media.
        /// </summary>
        private void JoinReplacing(SIPCall newCall, AbstractLocalCall localCall)
        {
            EventHandler<InviteArgs> invited = null;
            invited = (sender, offer) =>
            {
                newCall.Invite.InitialInviteReceived -= invited;
                MediaDescription answer = localCall.MediaDescription.Clone();
                answer.Answer(offer.MediaDescription);
                newCall.Invite.SendResponse(new InviteResponseArgs(localCall.Owner.ExtensionID, ResponseCodes.OK, answer) { CSeq = offer.CSeq, CallID = offer.CallID });
            };
            EventHandler<CallStateChangedArgs> inCall = null;
            inCall = (sender, e) =>
            {
                if (e.State != CallState.InCall)
                    return;
                newCall.CallStateChanged -= inCall;
                JoinIncoming(newCall, localCall);
            };
            newCall.Invite.InitialInviteReceived += invited;
            newCall.CallStateChanged += inCall;
            newCall.Invite.BeginIncomingCall(localCall.GetSIPInfo());
        }

        private CallSession CreateSession(ISessionCall caller, ISessionCall callee)
        {
            var session = new CallSession(caller, callee, SessionMode.ForceP2P, new SessionDependencies(null, _sessions, null));
            session.BlindTransferRequest += Session_BlindTransferRequest;
            session.AttendedTransferRequest += Session_AttendedTransferRequest;
            // Kept while it lasts, so an attended transfer finds the session of its target.
            _sessions.TryAddSession(session);
            SIPCall remote = (caller as SIPCall) ?? (callee as SIPCall);
            AbstractLocalCall localCall = (caller as AbstractLocalCall) ?? (callee as AbstractLocalCall);
            EventHandler<AttendedTransferArgs> replaceRequested = (sender, e) => ReplaceRequested(session, remote, localCall, e);
            remote.Transfer.AttendedTransferRequested += replaceRequested;
            session.SessionStateChanged += (sender, e) =>
            {
                if (!e.SessionState.IsSessionEnded())
                    return;
                _sessions.TryRemoveSession(session);
                remote.Transfer.AttendedTransferRequested -= replaceRequested;
                // The session does not relay a refusal (as the PBX's call manager does for its
                // sessions): a caller still waiting gets the callee's final error response.
                if (e.StatusCode >= 300 && (CallStateEx.IsInSetupCall(caller.CallState) || CallStateEx.IsRinging(caller.CallState)))
                    caller.Invite.SendResponse(new InviteResponseArgs(e.StatusCode) { ReasonPhrase = e.ReasonPhrase });
                if (remote.DialogID != null)
                    _clientSessions.TryRemoveSession(remote.DialogID);
            };
            return session;
        }

        /// <summary>
        /// The softphone carries out a blind transfer itself, as the PBX's call manager does for
        /// its sessions. When the local call transfers, the other party is sent a REFER and the
        /// progress it reports goes to the session. When the other party transfers (its REFER),
        /// the local call is joined to a new call to the target, whose progress goes back to the
        /// other party.
        /// </summary>
        private void Session_BlindTransferRequest(object sender, SessionBlindTransferEventArgs e)
        {
            var session = (CallSession)sender;
            var remote = e.Transferee as SIPCall;
            if (remote != null)
            {
                remote.Transfer.TransferStateChanged += (s, state) => session.NotifyTransferState(state.TransferState);
                session.AcceptTransfer();
                remote.Transfer.SendBlindTransfer(e.Target);
                return;
            }

            var localCall = e.Transferee as AbstractLocalCall;
            SIPCall targetCall = CreateTargetCall(localCall, e.Target.TargetSIPAddress, e.Target.Target, null);
            if (targetCall == null)
            {
                session.RejectTransfer();
                return;
            }
            session.AcceptTransfer();
            session.NotifyTransferState(TransferState.Trying);
            StartTransferSession(localCall, targetCall, (state, statusCode) => session.NotifyTransferState(state));
        }

        /// <summary>
        /// The local call transfers its other party to the other party of its target call: the
        /// other party is sent a REFER that replaces the target's dialog, and the progress it
        /// reports goes to the session.
        /// </summary>
        private void Session_AttendedTransferRequest(object sender, SessionAttendedTransferEventArgs e)
        {
            var session = (CallSession)sender;
            var remote = e.Transferee as SIPCall;
            if (remote == null)
            {
                session.RejectTransfer();
                return;
            }
            remote.Transfer.TransferStateChanged += (s, state) => session.NotifyTransferState(state.TransferState);
            session.AcceptTransfer();
            remote.Transfer.SendAttendedTransfer(new AttendedTransferArgs(e.Transferor.Owner.ExtensionID, e.Target));
        }

        /// <summary>
        /// The other party transfers the local call to a call of its own (a REFER that replaces a
        /// dialog this side does not know, so the session names no target): the local call is
        /// joined to a new call to the target that replaces that dialog. The progress goes back
        /// to the other party; once the local call is with the target, the session with the
        /// other party is closed, so its BYE no longer reaches the local call.
        /// </summary>
        private void ReplaceRequested(CallSession session, SIPCall sipCall, AbstractLocalCall localCall, AttendedTransferArgs e)
        {
            if (e.Target != null)
                return;
            // The REFER names the dialog as the target sees it, while the INVITE writes the dialog
            // it replaces as its sender's own (local tag as from-tag), so the tags change places.
            DialogID replaces = e.ReplacesDialogID;
            if (replaces != null)
                replaces = new DialogID(replaces.CallID, replaces.LocalTag, replaces.RemoteTag);
            SIPCall targetCall = CreateTargetCall(localCall, e.TargetSIPAddress, null, replaces);
            if (targetCall == null)
            {
                sipCall.Transfer.RejectTransfer();
                return;
            }
            sipCall.Transfer.AcceptTransfer(localCall.Owner.ExtensionID);
            sipCall.Transfer.NotifyTransferStateChanged(new TransferStateChangedEventArgs(100, null, TransferState.Trying));
            StartTransferSession(localCall, targetCall, (state, statusCode) =>
            {
                if (state == TransferState.Completed)
                    session.Close();
                sipCall.Transfer.NotifyTransferStateChanged(new TransferStateChangedEventArgs(statusCode, null, state));
            });
        }

        /// <summary>
        /// The call from the line of the local call to the target (the number at the line's
        /// domain when only a number is given), replacing the dialog when one is given. Null
        /// when there is no line or target.
        /// </summary>
        private SIPCall CreateTargetCall(AbstractLocalCall localCall, SIPAddress target, string number, DialogID replaces)
        {
            var line = localCall != null ? localCall.Owner as AbstractPhoneLine : null;
            if (line == null)
                return null;
            SIPAddress identity = line.UAInstance.InstanceInfo.Identity;
            if (target == null && !string.IsNullOrEmpty(number))
                target = new SIPAddress(number, identity.Address);
            if (target == null)
                return null;
            var dialInfo = new DialInfo(target, identity);
            return line.IsDirectIPLine
                ? CreateOutgoingSIPCall(line, _idFactory.CreateCallID(), dialInfo, target.Host, target.Port, replaces)
                : CreateOutgoingSIPCall(line, _idFactory.CreateCallID(), dialInfo, null, 0, replaces);
        }

        /// <summary>
        /// Joins the local call (already in a call) to the call to the transfer target and
        /// reports once how the transfer ends: Completed (200) when the two are in call, or the
        /// failure of the target's answer when the session ends before.
        /// </summary>
        private void StartTransferSession(AbstractLocalCall localCall, SIPCall targetCall, Action<TransferState, int> report)
        {
            CallSession transferSession = CreateSession(localCall, targetCall);
            bool reported = false;
            transferSession.SessionStateChanged += (s, state) =>
            {
                if (reported || (state.SessionState != SessionState.InCall && !state.SessionState.IsSessionEnded()))
                    return;
                reported = true;
                if (state.SessionState == SessionState.InCall)
                    report(TransferState.Completed, 200);
                else if (state.StatusCode >= 300)
                    report(TransferStateEx.FromStatusCode(state.StatusCode), state.StatusCode);
                else
                    report(TransferState.Failed, 500);
            };
            transferSession.Start();
        }
    }
}
