using System;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Base of the sub-sessions (P2P and relay) of a session: the two legs, the state, the
    /// transfer and redirection in progress. Transfer requests are recorded here and passed to the
    /// upper session, which decides on them.
    /// </summary>
    public abstract class SessionAbstract : ISubSession, IUpperSession, IStatefulSession, ISessionMediaConnector
    {
        protected SessionAbstract(SubSessionType sessionType, ISessionCall caller, ISessionCall callee, IUpperSession upperSession, SessionDependencies dependencies, SessionVariables sessionVariables, SessionState initialSessionState)
        {
            SessionType = sessionType;
            Caller = caller;
            Callee = callee;
            UpperSession = upperSession;
            Dependencies = dependencies;
            MainSessionVariables = sessionVariables;
            SessionState = initialSessionState;
            Logger = LogManager.GetLogger(string.Format("{0}.{1}.{2}", CallSession.LoggerPrefix, upperSession.SessionID, sessionType));
        }

        public SubSessionType SessionType { get; private set; }
        public ISessionCall Caller { get; private set; }
        public ISessionCall Callee { get; private set; }
        protected IUpperSession UpperSession { get; private set; }
        protected SessionDependencies Dependencies { get; private set; }
        protected SessionVariables MainSessionVariables { get; private set; }
        protected ILog Logger { get; private set; }

        /// <summary>
        /// The lock shared by every part of the session.
        /// </summary>
        protected object Sync { get { return MainSessionVariables.Sync; } }

        public string SessionID { get { return UpperSession.SessionID; } }
        public SessionCreationMode SessionCreationMode { get; protected set; }
        public SessionState SessionState { get; protected set; }
        public Transfer Transfer { get; protected set; }
        public RedirectionInfo RedirectionInfo { get; protected set; }

        /// <summary>
        /// The other session of an attended transfer in progress, or null.
        /// </summary>
        protected CallSession AttendedSession
        {
            get
            {
                AttendedTransfer attendedTransfer = Transfer as AttendedTransfer;
                return attendedTransfer != null ? attendedTransfer.AttendedSession : null;
            }
        }

        public virtual CallMediaInfo CallerMediaInfo { get { return CallMediaInfo.FromMediaDescription(Caller.MediaDescription); } }
        public virtual CallMediaInfo CalleeMediaInfo { get { return CallMediaInfo.FromMediaDescription(Callee.MediaDescription); } }

        public event EventHandler<SessionStateChangeEventArgs> SessionStateChanged;

        /// <summary>
        /// Stores the state and reports it, with the previous one, to the listeners.
        /// </summary>
        public virtual void SetSessionState(SessionState newState, int statusCode = 0, string reasonPhrase = null)
        {
            SessionStateChangeEventArgs args;
            lock (Sync)
            {
                args = new SessionStateChangeEventArgs(newState, statusCode, reasonPhrase);
                args.PreviousSessionState = SessionState;
                SessionState = newState;
            }

            EventHandler<SessionStateChangeEventArgs> handler = SessionStateChanged;
            if (handler != null)
                handler(this, args);
        }

        public abstract void UpdateSessionState(SessionState newState);

        /// <summary>
        /// The state set from the session above this one.
        /// </summary>
        public void SetSubSessionState(SessionState sessionState, int statusCode = 0, string reasonPhrase = null)
        {
            SetSessionState(sessionState, statusCode, reasonPhrase);
        }

        public abstract void Start();
        public abstract void Close();
        public abstract void CloseWithHangUp();
        public abstract bool Hold();
        public abstract bool Unhold();
        public abstract void AcceptTransfer();
        public abstract void RejectTransfer();
        public abstract void NotifyTransferState(TransferState transferState);
        public abstract void ForceTransfer(Transfer transfer);
        public abstract void SendReInvite(CallParty side, ISessionCall sender, InviteArgs args);
        public abstract void SendPBXReInvite(CallParty startWith = CallParty.Caller);
        public abstract void OnReInviteRequested(CallParty side, ISessionCall sender, InviteArgs args, bool ignoreReInviteFinished = false);
        public abstract void ThirdPartyRedirection(RedirectionInfo redirectionInfo);
        public abstract void SubscribeToEvents();
        public abstract void UnsubscribeFromEvents();

        public abstract bool ConnectAudioReceiver(CallParty side, IAudioReceiver receiver);
        public abstract bool DisconnectAudioReceiver(CallParty side, IAudioReceiver receiver);
        public abstract bool ConnectAudioSender(CallParty side, IAudioSender sender);
        public abstract bool DisconnectAudioSender(CallParty side, IAudioSender sender);
        public abstract bool ConnectVideoReceiver(CallParty side, IVideoReceiver receiver);
        public abstract bool DisconnectVideoReceiver(CallParty side, IVideoReceiver receiver);

        /// <summary>
        /// A REFER with Replaces: the transfer is recorded and passed up. It is rejected when a
        /// transfer of these calls is already running, or when the session of the target is not
        /// found.
        /// </summary>
        public virtual void OnAttendedTransferRequested(ISessionCall transferor, ISessionCall transferee, ISessionCall target, CallParty targetParty)
        {
            lock (Sync)
            {
                // A REFER that replaces a dialog unknown here (a phone's attended transfer, whose
                // target is a call of the transferor) names no call: the session's owner takes it.
                if (target == null)
                    return;
                LogManager.LogWithCode(Logger, 85058, transferor.Owner.ExtensionID, transferee.Owner.ExtensionID, target.Owner.ExtensionID);
                if (TransferIsInProgress(transferor, transferee))
                {
                    LogManager.LogWithCode(Logger, 85056);
                    transferor.Transfer.RejectTransfer();
                    return;
                }

                CallParty realTargetParty;
                ISessionCall realTarget = GetRealAttendedTransferTarget(transferor, target, targetParty, out realTargetParty);
                CallSession attendedSession = realTarget != null ? Dependencies.SessionContainer.GetInternalSession(realTarget) : null;
                if (attendedSession == null)
                {
                    LogManager.LogWithCode(Logger, 85057);
                    transferor.Transfer.RejectTransfer();
                    return;
                }

                Transfer = new AttendedTransfer(transferor, transferee, realTarget, realTargetParty, this, attendedSession);
                UpperSession.OnAttendedTransferRequested(transferor, transferee, realTarget, realTargetParty);
            }
        }

        /// <summary>
        /// The target named in a REFER is the transferor's leg in its other session; the real target
        /// is the other party of that session. Null when that session is not found.
        /// </summary>
        protected virtual ISessionCall GetRealAttendedTransferTarget(ISessionCall transferor, ISessionCall target, CallParty targetParty, out CallParty realTargetParty)
        {
            realTargetParty = targetParty;
            CallSession targetSession = Dependencies.SessionContainer.GetInternalSession(target);
            if (targetSession == null)
                return null;

            if (targetSession.Caller.Equals(target))
            {
                realTargetParty = CallParty.Callee;
                return targetSession.Callee;
            }

            realTargetParty = CallParty.Caller;
            return targetSession.Caller;
        }

        /// <summary>
        /// A REFER without Replaces: the transfer is recorded and passed up, unless a transfer of
        /// these calls is already running.
        /// </summary>
        public virtual void OnBlindTransferRequested(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target)
        {
            lock (Sync)
            {
                LogManager.LogWithCode(Logger, 85059, transferor.Owner.ExtensionID, transferee.Owner.ExtensionID, target);
                if (TransferIsInProgress(transferor, transferee))
                {
                    LogManager.LogWithCode(Logger, 85056);
                    transferor.Transfer.RejectTransfer();
                    return;
                }

                Transfer = new BlindTransfer(transferor, transferee, target, this);
                UpperSession.OnBlindTransferRequested(transferor, transferee, target);
            }
        }

        /// <summary>
        /// True when a session of the transferor or the transferee is already asked to transfer or
        /// transferring.
        /// </summary>
        protected bool TransferIsInProgress(ISessionCall transferor, ISessionCall transferee)
        {
            ISessionContainerPbx container = Dependencies.SessionContainer;
            return container.GetInternalSessions(transferor).Concat(container.GetInternalSessions(transferee))
                .Any(session => session.SessionState == SessionState.TransferRequested || session.SessionState == SessionState.Transferring);
        }

        /// <summary>
        /// A blind transfer started by the host (not by a REFER).
        /// </summary>
        public void ThirdPartyBlindTransfer(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target)
        {
            lock (Sync)
            {
                Transfer = new BlindTransfer(transferor, transferee, target, this);
                ThirdPartyTransfer();
                UpperSession.OnBlindTransferRequested(transferor, transferee, target);
            }
        }

        /// <summary>
        /// An attended transfer started by the host; the target is the other party of the target
        /// session.
        /// </summary>
        public void ThirdPartyAttendedTransfer(ISessionCall transferor, ISessionCall transferee, ISessionCall target, CallParty targetParty)
        {
            lock (Sync)
            {
                CallSession attendedSession = Dependencies.SessionContainer.GetInternalSession(target);
                if (attendedSession == null)
                {
                    LogManager.LogWithCode(Logger, 85057);
                    return;
                }

                Transfer = new AttendedTransfer(transferor, transferee, target, targetParty, this, attendedSession);
                ThirdPartyTransfer();
                UpperSession.OnAttendedTransferRequested(transferor, transferee, target, targetParty);
            }
        }

        /// <summary>
        /// Called when the host starts a transfer, after Transfer is set. Nothing to do for a
        /// session whose legs are the calls themselves.
        /// </summary>
        protected virtual void ThirdPartyTransfer()
        {
        }

        /// <summary>
        /// The callee redirected the call: the target is kept for the router and the session
        /// ends as Redirected.
        /// </summary>
        public virtual void OnRedirected(RedirectionInfo redirectionInfo)
        {
            lock (Sync)
            {
                RedirectionInfo = redirectionInfo;
                SetSessionState(SessionState.Redirected);
            }
        }

        public virtual void OnMessageSent(Message message)
        {
            UpperSession.OnMessageSent(message);
        }
    }
}
