/*
 * Bridges a caller leg and a callee leg through a switching sub-session, and wraps call control
 * (DTMF relay, attended and blind transfer, forwarding, hold, hang-up) and media hookup in logged
 * calls that hand the work to that sub-session. The constructor builds the shared SessionVariables
 * and assigns the session IDs. It infers the creation mode from the legs' states, then creates a
 * SwitchSession and subscribes to its state changes; Start runs it afterwards. The state changes
 * only in the constructor and in SetSessionState, which keeps ring and talk timing, snapshots
 * media descriptions and raises SessionStateChanged, then Closed once the state counts as ended.
 * Most call-control members lock _sessionVariables.Sync, and the sub-session reports back through
 * the explicit IUpperSession members.
 */
using Ozeki.Common;
using System;
using System.Text;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Outside callers use the public members, while the sub-session calls back only through the
    /// explicitly implemented IUpperSession methods.
    /// </summary>
    public class CallSession : ISession, ISessionMediaConnector, IUpperSession, IStatefulSession
    {
        public const string LoggerPrefix = "PBX.Session";

        /// <summary>
        /// State held just before the latest change; it is handed out as PreviousSessionState in
        /// every state event.
        /// </summary>
        private SessionState _prevSessionState;

        /// <summary>
        /// Shared with the sub-session; the constructor puts a per-session scheduler on it before
        /// the sub-session is built, so both use the same one.
        /// </summary>
        private SessionDependencies _dependencies;

        private ISessionContainerPbx _sessionContainer;

        /// <summary>
        /// Created in the constructor as a SwitchSession; transfer, hold, forwarding and media
        /// calls all delegate to it.
        /// </summary>
        private ISubSession _session;

        /// <summary>
        /// Holds both legs and the ring time, and its Sync object serves as this session's lock.
        /// </summary>
        private SessionVariables _sessionVariables;

        /// <summary>
        /// Time of the last real state change, or of Start; ring, talk and state durations are all
        /// measured from it.
        /// </summary>
        private DateTime _lastStateTime;

        /// <summary>
        /// Ring and talk totals are written only on transitions; RingDuration and TalkDuration add
        /// the live part of the current state on read.
        /// </summary>
        private TimeSpan _ringDurationSum;

        private TimeSpan _talkDurationSum;

		/// <summary>
		/// Supplies a reason text when a state change carries a status code but no phrase.
		/// </summary>
		private SIPReasonPhrases reasonPhrases;

		/// <summary>
		/// Named from LoggerPrefix plus SessionID, so it is created only after the session ID is
		/// final.
		/// </summary>
		private ILog _logger;

        public event EventHandler<Ozeki.Media.VoIPEventArgs<Message>> MessageSent;
		/// <summary>
		/// Raises MessageSent with this session as sender; the handler is copied to a local first
		/// so a concurrent unsubscribe cannot null it between the check and the call.
		/// </summary>
		void IUpperSession.OnMessageSent(Message message)
		{
			EventHandler<Ozeki.Media.VoIPEventArgs<Message>> messageSent = this.MessageSent;
			if (messageSent != null)
			{
				messageSent((object)this, new Ozeki.Media.VoIPEventArgs<Message>(message));
			}
		}

		/// <summary>
		/// Relays a key as an application/dtmf-relay INFO to the leg opposite the party that
		/// pressed it, so a caller key reaches the callee and any other party's key reaches the
		/// caller; it returns true once the INFO is handed to the leg.
		/// </summary>
		public bool SendDTMF(int key, CallParty party)
		{
			lock (_sessionVariables.Sync)
			{
				LogManager.LogWithCode(_logger, 85012, new object[2] { party, key });
				OzLogger.Log(CallManager.LogSource, LogLevel.EXTENDED, "[Session " + SessionID + "] DTMF sent by " + party.ToString() + "; Key:" + key.ToString());
				string data = ApplicationDtmfRelayParser.Serialize(new DtmfSignal(key, 240));
				InfoData package = new InfoData("application", "dtmf-relay", data);
				InfoRequestArgs args = new InfoRequestArgs();
				args.Package = package;
				if (party == CallParty.Caller)
				{
					_sessionVariables.Callee.Info.SendInfo(args);
				}
				else
				{
					_sessionVariables.Caller.Info.SendInfo(args);
				}
				return true;
			}
		}

		/// <summary>
		/// Works out the transfer roles from the one party this session shares with the target
		/// session. It needs an in-call state and a target session found by ID in the container,
		/// and returns false otherwise or when the two sessions share no owner.
		/// </summary>
		public bool AttendedTransfer(string targetSessionID)
		{
			lock (_sessionVariables.Sync)
			{
				if (!this.SessionState.IsInCall())
				{
					LogManager.LogWithCode(_logger, 85005, new object[2] { targetSessionID, this.SessionState });
					return false;
				}

				CallSession targetSession = _sessionContainer.GetInternalSession(targetSessionID);
				if (targetSession == null)
				{
					LogManager.LogWithCode(_logger, 85006, new object[1] { targetSessionID });
					return false;
				}

				ISessionCall transferor;
				ISessionCall transferee;
				ISessionCall target;
				CallParty targetParty;
				// Example: this session is A calling B and the target session is A calling C; the
				// caller owners match, so A is transferor, B is transferee, and the target is the
				// other session's callee C with targetParty Callee.
				if (Caller.Owner.Equals(targetSession.Caller.Owner))
				{
					transferor = Caller;
					transferee = Callee;
					target = targetSession.Callee;
					targetParty = CallParty.Callee;
				}
				else if (Caller.Owner.Equals(targetSession.Callee.Owner))
				{
					transferor = Caller;
					transferee = Callee;
					target = targetSession.Caller;
					targetParty = CallParty.Caller;
				}
				else if (Callee.Owner.Equals(targetSession.Caller.Owner))
				{
					transferor = Callee;
					transferee = Caller;
					target = targetSession.Callee;
					targetParty = CallParty.Callee;
				}
				else if (Callee.Owner.Equals(targetSession.Callee.Owner))
				{
					transferor = Callee;
					transferee = Caller;
					target = targetSession.Caller;
					targetParty = CallParty.Caller;
				}
				else
				{
					return false;
				}
				// The owners are compared in order caller/caller, caller/callee, callee/caller,
				// callee/callee, and the first match wins.
				LogManager.LogWithCode(_logger, 85007, new object[4] { transferor.Owner.ExtensionID, transferee.Owner.ExtensionID, target.Owner.ExtensionID, targetSessionID });
				_session.ThirdPartyAttendedTransfer(transferor, transferee, target, targetParty);
				return true;
			}
		}

		/// <summary>
		/// The caller names the transferee leg of this session, so the other leg becomes the
		/// transferor, and `target` picks which leg of the target session receives the transferee.
		/// </summary>
		public bool AttendedTransfer(CallParty transferee, string targetSessionID, CallParty target)
		{
			lock (_sessionVariables.Sync)
			{
				CallSession targetSession = _sessionContainer.GetInternalSession(targetSessionID);
				if (targetSession == null)
				{
					OzLogger.Log(CallManager.LogSource, LogLevel.EXTENDED, "[Session " + SessionID + "] Attended transfer not possible. Target session not found. TargetSessionID: " + targetSessionID);
					LogManager.LogWithCode(_logger, 85006, new object[1] { targetSessionID });
					return false;
				}
				ISessionCall transferor;
				ISessionCall transferee2;
				if (transferee == CallParty.Callee)
				{
					transferor = Caller;
					transferee2 = Callee;
				}
				else
				{
					transferor = Callee;
					transferee2 = Caller;
				}
				ISessionCall targetCall = ((target == CallParty.Callee) ? targetSession.Callee : targetSession.Caller);
				// Refuses when the chosen target leg belongs to the same owner as the transferee,
				// which would connect that party to itself.
				if (targetCall.Owner.Equals(transferee2.Owner))
				{
					return false;
				}
				OzLogger.Log(CallManager.LogSource, LogLevel.EXTENDED, "[Session " + SessionID + "] Attended transfer requested by " + transferor.Owner.ToString() + "; Transferring " + transferee2.Owner?.ToString() + "; To " + targetCall.Owner?.ToString() + "; TargetSessionID: " + targetSessionID);
				LogManager.LogWithCode(_logger, 85007, new object[4] { transferor.Owner.ExtensionID, transferee2.Owner.ExtensionID, targetCall.Owner.ExtensionID, targetSessionID });
				_session.ThirdPartyAttendedTransfer(transferor, transferee2, targetCall, target);
				return true;
			}
		}

		public event EventHandler<SessionAttendedTransferEventArgs> AttendedTransferRequest;
		/// <summary>
		/// Every request is logged, but subscribers hear about it only while the sub-session's
		/// current Transfer is an AttendedTransfer.
		/// </summary>
		protected virtual void OnAttendedTransferRequest(ISessionCall transferor, ISessionCall transferee, ISessionCall target)
		{
			LogManager.LogWithCode(_logger, 85027, new object[3] { transferor.Owner.ExtensionID, transferee.Owner.ExtensionID, target.Owner.ExtensionID });
			if (_session.Transfer is AttendedTransfer)
			{
				EventHandler<SessionAttendedTransferEventArgs> attendedTransferRequest = AttendedTransferRequest;
				if (attendedTransferRequest != null)
				{
					attendedTransferRequest((object)this, new SessionAttendedTransferEventArgs(transferor, transferee, target));
				}
			}
		}

		/// <summary>
		/// The target party passed by the sub-session is not forwarded to the event.
		/// </summary>
		void IUpperSession.OnAttendedTransferRequested(ISessionCall transferor, ISessionCall transferee, ISessionCall target, CallParty targetParty)
		{
			OnAttendedTransferRequest(transferor, transferee, target);
		}
		void IUpperSession.OnRedirected(RedirectionInfo redirectionInfo)
		{
		}
		/// <summary>
		/// Allowed only while ringing or in setup; the sub-session gets a MovedTemporarily
		/// redirection to `target`, and true means the request was handed on, not that it
		/// succeeded.
		/// </summary>
		public bool Forward(string target)
		{
			lock (_sessionVariables.Sync)
			{
				if (!this.SessionState.IsRinging() && !this.SessionState.IsSetup())
				{
					OzLogger.Log(CallManager.LogSource, LogLevel.ERROR, "[Session " + SessionID + "] Forward not possible, because is call is not ringing nor is in setup state.");
					LogManager.LogWithCode(_logger, 85011, new object[1] { target });
					return false;
				}
				LogManager.LogWithCode(_logger, 85033, new object[1] { target });
				OzLogger.Log(CallManager.LogSource, LogLevel.EXTENDED, "[Session " + SessionID + "] Forwarding call to " + target);
				RedirectionInfo info = new RedirectionInfo(RedirectionType.MovedTemporarily, target);
				_session.ThirdPartyRedirection(info);
				return true;
			}
		}

		public event EventHandler<SessionBlindTransferEventArgs> BlindTransferRequest;
		/// <summary>
		/// Unlike the attended case, each blind transfer request reaches subscribers without
		/// filtering on the transfer type.
		/// </summary>
		protected virtual void OnBlindTransferRequest(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target)
		{
			LogManager.LogWithCode(_logger, 85060, new object[3] { transferor.Owner.ExtensionID, transferee.Owner.ExtensionID, target });
			OzLogger.Log(CallManager.LogSource, LogLevel.EXTENDED, "[Session " + SessionID + "] Blind transfer requested by " + transferor.Owner.ToString() + "; Send " + transferee.Owner.ToString() + "; To: " + target.ToString());
			EventHandler<SessionBlindTransferEventArgs> blindTransferRequest = BlindTransferRequest;
			if (blindTransferRequest != null)
			{
				blindTransferRequest((object)this, new SessionBlindTransferEventArgs(transferor, transferee, target));
			}
		}

		void IUpperSession.OnBlindTransferRequested(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target)
		{
			OnBlindTransferRequest(transferor, transferee, target);
		}

		/// <summary>
		/// Checks the target first, so a null or empty target fails even in call, then requires the
		/// in-call state. The named transferor's opposite leg is the transferee, and the args carry
		/// the transferor's extension ID with the raw target string.
		/// </summary>
		public bool BlindTransfer(CallParty transferor, string target)
		{
			lock (_sessionVariables.Sync)
			{
				if (string.IsNullOrEmpty(target))
				{
					OzLogger.Log(CallManager.LogSource, LogLevel.ERROR, "[Session " + SessionID + "] Blind transfer failed. No transfer target specified.");
					LogManager.LogWithCode(_logger, 85002, new object[2] { transferor, target });
					return false;
				}
				if (!this.SessionState.IsInCall())
				{
					OzLogger.Log(CallManager.LogSource, LogLevel.ERROR, "[Session " + SessionID + "] Blind transfer failed. Cannot transfer while the call is being established.");
					LogManager.LogWithCode(_logger, 85004, new object[3] { transferor, target, this.SessionState });
					return false;
				}
				ISessionCall transferor2;
				ISessionCall transferee;
				if (transferor == CallParty.Caller)
				{
					transferor2 = Caller;
					transferee = Callee;
				}
				else
				{
					transferor2 = Callee;
					transferee = Caller;
				}
				
				OzLogger.Log(CallManager.LogSource, LogLevel.EXTENDED, "[Session " + SessionID + "] Blind transfer requested by " + transferor2.Owner.ToString() + "; Transferring " + transferee.Owner?.ToString() + "; To " + target);
				LogManager.LogWithCode(_logger, 85003, new object[3] { transferor, transferee.Owner.ExtensionID, target });
				_session.ThirdPartyBlindTransfer(transferor2, transferee, new BlindTransferArgs(transferor2.Owner.ExtensionID, target));
				return true;
			}
		}
		/// <summary>
		/// Refused while the call is not yet in call; otherwise the result is whatever the
		/// sub-session's Hold reports.
		/// </summary>
		public bool Hold()
		{
			lock (_sessionVariables.Sync)
			{
				if (!this.SessionState.IsInCall())
				{
					OzLogger.Log(CallManager.LogSource, LogLevel.ERROR, "[Session " + SessionID + "] Hold not possible: Call establishment in progress.");
					return false;
				}

				LogManager.LogWithCode(_logger, 85008);
				OzLogger.Log(CallManager.LogSource, LogLevel.EXTENDED, "[Session " + SessionID + "] Hold.");
				return _session.Hold();
			}
		}
		/// <summary>
		/// Same state rule as Hold; the result comes from the sub-session's Unhold.
		/// </summary>
		public bool Unhold()
		{
			lock (_sessionVariables.Sync)
			{
				if (!this.SessionState.IsInCall())
				{
					OzLogger.Log(CallManager.LogSource, LogLevel.ERROR, "[Session " + SessionID + "] Unhold not possible: Call establishment in progress.");
					return false;
				}
				LogManager.LogWithCode(_logger, 85009);
				OzLogger.Log(CallManager.LogSource, LogLevel.EXTENDED, "[Session " + SessionID + "] Unhold.");
				return _session.Unhold();
			}
		}
		/// <summary>
		/// ringTime defaults to 60 and is passed unchanged into SessionVariables. Leg states at
		/// construction decide the creation mode, and an optional SessionIds carries identities
		/// inherited from related sessions.
		/// </summary>
		public CallSession(ISessionCall caller, ISessionCall callee, SessionMode mode, SessionDependencies dependencies, int ringTime = 60, SessionIds sessionIds = null)
        {
            _dependencies = dependencies;
            _sessionContainer = dependencies.SessionContainer;
            _sessionVariables = new SessionVariables(caller, callee, ringTime);
            CallerInfo = new CallInfo(caller);
            CalleeInfo = new CallInfo(callee);
            StartTime = DateTime.Now;
            // With no ids a fresh session has one generated ID serving as both master and session
            // ID; with ids all five are copied.
            if (sessionIds == null)
            {
                MasterSessionID = UniqueIdGenerator.GenerateId();
                SessionID = MasterSessionID;
            }
            else
            {
                MasterSessionID = sessionIds.MasterSessionId;
                ParentSessionID = sessionIds.ParentSessionId;
                SessionID = sessionIds.SessionId;
                TransferredSessionID = sessionIds.TransferredSession;
                TransferredSessionID2 = sessionIds.TransferredSession2;
            }
            // Even with supplied ids, a missing SessionID is generated so the logger name,
            // scheduler, Equals and GetHashCode always get a value from here.
            if (SessionID == null)
            {
                SessionID = UniqueIdGenerator.GenerateId();
            }
            _logger = LogManager.GetLogger($"{LoggerPrefix}.{SessionID}");
            // Replaces the scheduler on the shared dependencies object, so this must run before
            // the SwitchSession is constructed with _dependencies.
            dependencies.Scheduler = new SessionTaskScheduler(SessionID);
            // Both legs already in call means the session joins two live calls (AttendedTransfer);
            // only the caller in call means BlindTransfer; anything else is Normal.
            if (caller.CallState.IsInCall() && callee.CallState.IsInCall())
            {
                SessionCreationMode = SessionCreationMode.AttendedTransfer;
            }
            else if (caller.CallState.IsInCall())
            {
                SessionCreationMode = SessionCreationMode.BlindTransfer;
            }
            else
            {
                SessionCreationMode = SessionCreationMode.Normal;
            }
            _prevSessionState = SessionState.Created;
            SessionState = SessionState.Created;
			reasonPhrases = new SIPReasonPhrases();
			// The sub-session gets this object as its upper session and the shared variables, and
			// the state handler is attached before Start can run it.
			_session = new SwitchSession(this, mode, _sessionVariables, _dependencies);
            _session.SessionStateChanged += Session_SessionStateChanged;
            LogManager.LogWithCode(_logger, 85000, new object[10] { CallerInfo.Owner.ExtensionID, CalleeInfo.DialInfo.CallerID, Callee.Owner.ExtensionID, CalleeInfo.DialInfo.Dialed, MasterSessionID, ParentSessionID, mode, SessionCreationMode, CallerInfo.CallID, CalleeInfo.CallID });
            StringBuilder logMessage = new StringBuilder();
            logMessage.Append("Created");
            logMessage.Append("; Caller:" + CallerInfo.Owner.ToString());
            logMessage.Append("; Caller ID:" + CalleeInfo.DialInfo.CallerID);
            logMessage.Append("; Called:" + Callee.Owner.ToString());
            logMessage.Append("; Dialed:" + CalleeInfo.DialInfo.Dialed);
            logMessage.Append("; Mode: " + mode.ToString());
            logMessage.AppendLine("; Creation mode:" + SessionCreationMode.ToString());
            if (!string.IsNullOrEmpty(ParentSessionID))
            {
                logMessage.AppendLine("Parent session ID: " + ParentSessionID);
            }
            logMessage.AppendLine("Caller leg call ID:" + CallerInfo.CallID);
            logMessage.AppendLine("Called leg call ID:" + CalleeInfo.CallID);
            OzLogger.Log(CallManager.LogSource, LogLevel.EXTENDED, "[Session " + SessionID + "]", logMessage.ToString(), false);
        }
        /// <summary>
        /// Stamps _lastStateTime before starting, so the first ring or setup span is measured from
        /// here rather than from construction.
        /// </summary>
        public virtual void Start()
        {
            lock (_sessionVariables.Sync)
            {
                LogManager.LogWithCode(_logger, 85023);
                _lastStateTime = DateTime.Now;
                _session.Start();
            }
        }
        /// <summary>
        /// Skips the sub-session entirely: only the caller leg is started and its INVITE is
        /// answered with a status code equal to the redirection type's numeric value; the callee
        /// leg is never started.
        /// </summary>
        internal void StartWithRedirection(RedirectionInfo redirection, string reasonPhrase)
        {
            lock (_sessionVariables.Sync)
            {
                InviteResponseArgs args = new InviteResponseArgs(Callee.Owner.ExtensionID, (int)redirection.Type);
                args.ReasonPhrase = reasonPhrase;
                args.Details.RedirectionInfo = redirection;
                Caller.Start();
                Caller.Invite.SendResponse(args);
                SetSessionState(SessionState.Redirected);
            }
        }
        /// <summary>
        /// Answers the caller leg with the given error and maps its SIP status code to a state: 404
        /// gives NotFound, 480, 486 and 600 give Busy, and any other code gives Error, with the
        /// code and phrase passed along.
        /// </summary>
        internal void StartWithError(InviteResponseArgs lastError)
        {
            lock (_sessionVariables.Sync)
            {
                Caller.Start();
                Caller.Invite.SendResponse(lastError);
                SessionState newState = SessionState.Error;
                switch (lastError.StatusCode)
                {
                    case 404:
                        newState = SessionState.NotFound;
                        break;
                    case 480:
                    case 486:
                    case 600:
                        newState = SessionState.Busy;
                        break;
                }
                SetSessionState(newState, lastError.StatusCode, lastError.ReasonPhrase);
            }
        }
        public event EventHandler<SessionStateChangeEventArgs> SessionStateChanged;
        /// <summary>
        /// A status code of 0 means none, so the short form is used and the event's reason phrase
        /// is dropped.
        /// </summary>
        private void Session_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            if (e.StatusCode != 0)
            {
                SetSessionState(e.SessionState, e.StatusCode, e.ReasonPhrase);
            }
            else
            {
                SetSessionState(e.SessionState);
            }
        }
        /// <summary>
        /// Does nothing when the state does not change, so timestamps move only on real
        /// transitions. Leaving InCall adds the span to the talk total: entering InCall at 10 s and
        /// leaving at 70 s adds 60 s, and StateDuration becomes 60 s.
        /// </summary>
        private void UpdateStateTime(SessionState newState)
        {
            if (newState == SessionState)
            {
                return;
            }
            // The ring total is replaced rather than added to, with the time since the last
            // change.
            if (newState == SessionState.InCall && SessionState.IsRinging())
            {
                _ringDurationSum = DateTime.Now.Subtract(_lastStateTime);
                LogManager.LogWithCode(_logger, 85032, new object[1] { _ringDurationSum });
            }
            if (SessionState == SessionState.InCall && newState != SessionState.InCall)
            {
                _talkDurationSum += DateTime.Now.Subtract(_lastStateTime);
            }
            DateTime now = DateTime.Now;
            StateDuration = now - _lastStateTime;
            _lastStateTime = now;
        }
        /// <summary>
        /// Reports the current state plus the one before it, so listeners can tell which transition
        /// happened.
        /// </summary>
        private void OnSessionStateChanged(int statusCode, string reason)
        {
            SessionStateChangeEventArgs eventArgs = new SessionStateChangeEventArgs(SessionState, statusCode, reason);
            eventArgs.PreviousSessionState = _prevSessionState;
            EventHandler<SessionStateChangeEventArgs> sessionStateChanged = this.SessionStateChanged;
            sessionStateChanged?.Invoke(this, eventArgs);
        }
		/// <summary>
		/// Applies a state from the sub-session or from this class. Once ended the session ignores
		/// further states, and while TransferRequested it ignores InCall. Timing and media
		/// snapshots are updated under the lock, and an ended state closes the sub-session. The
		/// event and Closed are raised after the lock is released.
		/// </summary>
		public void SetSessionState(SessionState newState, int statusCode = 0, string reason = "")
		{
			lock (_sessionVariables.Sync)
			{
				LogManager.LogWithCode(_logger, 85030, new object[2] { SessionState, newState });
				OzLogger.Log(CallManager.LogSource, LogLevel.EXTENDED, "[Session " + SessionID + "] State changed from " + OzA_NiceTypeName.Get((Enum)SessionState) + " to " + OzA_NiceTypeName.Get((Enum)newState));
				// These early returns leave the whole method, so ignored changes raise no event at
				// all.
				if (SessionState.IsSessionEnded())
				{
					return;
				}
				if (SessionState == SessionState.TransferRequested && newState == SessionState.InCall)
				{
					return;
				}
				// When a transfer completes, a transferor leg still in call is hung up with a BYE.
				if (newState == SessionState.TransferCompleted && this.Transfer.Transferor.CallState.IsInCall())
				{
					this.Transfer.Transferor.Bye.SendBye();
				}
				UpdateMediaDescription();
				UpdateStateTime(newState);
				// A repeated state raises the event again but changes no stored state and fills in
				// no reason phrase.
				if (SessionState != newState)
				{
					// Example: status 486 with an empty reason gets its phrase from
					// SIPReasonPhrases; a caller-supplied reason is kept as is.
					if (statusCode != 0 && string.IsNullOrEmpty(reason))
					{
						reason = reasonPhrases.GetReasonPhrase(statusCode);
					}
					LogManager.LogWithCode(_logger, 85029, new object[1] { newState });
					_prevSessionState = SessionState;
					SessionState = newState;
					// The sub-session is closed inside the lock, before listeners hear of the
					// ending.
					if (SessionState.IsSessionEnded())
					{
						CloseSubSession();
					}
				}
			}
			// Handlers run without the session lock held.
			OnSessionStateChanged(statusCode, reason);
			if (SessionState.IsSessionEnded())
			{
				OnClosed();
			}
		}
		/// <summary>
		/// Copies the legs' media descriptions and the sub-session's media info onto CallerInfo and
		/// CalleeInfo, so the snapshot matches the latest state change.
		/// </summary>
		private void UpdateMediaDescription()
        {
            CallerInfo.MediaDescription = Caller.MediaDescription;
            CalleeInfo.MediaDescription = Callee.MediaDescription;
            CallerInfo.MediaInfo = _session.CallerMediaInfo;
            CalleeInfo.MediaInfo = _session.CalleeMediaInfo;
        }
        public void UpdateSessionState(SessionState newState)
        {
        }
        /// <summary>
        /// SetSessionState reads the transferor from here when a transfer completes.
        /// </summary>
        public Transfer Transfer => _session.Transfer;
        /// <summary>
        /// Accepting, rejecting and notifying transfer state all take the lock, log, and hand the
        /// call to the sub-session.
        /// </summary>
        public virtual void AcceptTransfer()
		{
			lock (_sessionVariables.Sync)
			{
				OzLogger.Log(CallManager.LogSource, LogLevel.EXTENDED, "[Session " + SessionID + "] Transfer accepted.");
				LogManager.LogWithCode(_logger, 85024);
				_session.AcceptTransfer();
			}
		}

		public virtual void NotifyTransferState(TransferState transferState)
		{
			lock (_sessionVariables.Sync)
			{
				OzLogger.Log(CallManager.LogSource, LogLevel.EXTENDED, "[Session " + SessionID + "] Transfer state: " + OzA_NiceTypeName.Get((Enum)transferState));
				LogManager.LogWithCode(_logger, 85026, new object[1] { transferState });
				_session.NotifyTransferState(transferState);
			}
		}

		public virtual void RejectTransfer()
		{
			lock (_sessionVariables.Sync)
			{
				OzLogger.Log(CallManager.LogSource, LogLevel.ERROR, "[Session " + SessionID + "] Transfer rejected.");
				LogManager.LogWithCode(_logger, 85025);
				_session.RejectTransfer();
			}
		}
		/// <summary>
		/// Gives the sub-session a ready-made transfer under the lock.
		/// </summary>
		internal void ForceTransfer(Transfer transfer)
        {
            lock (_sessionVariables.Sync)
            {
                OzLogger.Log(CallManager.LogSource, LogLevel.EXTENDED, "[Session " + SessionID + "] Forcing transfer.");
                _session.ForceTransfer(transfer);
            }
        }
        /// <summary>
        /// Passes the re-INVITE to the sub-session for the given side.
        /// </summary>
        void IUpperSession.OnReInviteRequested(CallParty side, ISessionCall sender, InviteArgs args, bool ignoreReInviteFinished)
        {
            _session.SendReInvite(side, sender, args);
        }
        /// <summary>
        /// Acts only when the sub-session is a SwitchSession, and always targets the caller side.
        /// </summary>
        public void SendPBXReInvite()
        {
            if (_session is SwitchSession sS)
            {
                sS.SendPBXReInvite(CallParty.Caller);
            }
        }
        #region Media


        /// <summary>
        /// The media connect and disconnect methods take no session lock. They log success and
        /// failure under separate codes, with the object's hash code so the same sender or receiver
        /// can be traced across connect and disconnect.
        /// </summary>
        public bool ConnectAudioReceiver(CallParty side, Media.IAudioReceiver receiver)
		{
            bool success = _session.ConnectAudioReceiver(side, receiver);
            if (success)
            {
                LogManager.LogWithCode(_logger, 85015, new object[3] { side, receiver, receiver.GetHashCode() });
            }
            else
            {
                LogManager.LogWithCode(_logger, 85017, new object[3] { side, receiver, receiver.GetHashCode() });
            }
            return success;
		}

		public bool DisconnectAudioReceiver(CallParty side, Media.IAudioReceiver receiver)
        {
            bool success = _session.DisconnectAudioReceiver(side, receiver);
            if (success)
            {
                LogManager.LogWithCode(_logger, 85016, new object[3] { side, receiver, receiver.GetHashCode() });
            }
            else
            {
                LogManager.LogWithCode(_logger, 85018, new object[3] { side, receiver, receiver.GetHashCode() });
            }
            return success;
		}

		public bool ConnectAudioSender(CallParty side, Media.IAudioSender sender)
        {
            bool success = _session.ConnectAudioSender(side, sender);
            if (success)
            {
                LogManager.LogWithCode(_logger, 85019, new object[3] { side, sender, sender.GetHashCode() });
            }
            else
            {
                LogManager.LogWithCode(_logger, 85020, new object[3] { side, sender, sender.GetHashCode() });
            }
            return success;
		}

		public bool DisconnectAudioSender(CallParty side, Media.IAudioSender sender)
        {
            bool success = _session.DisconnectAudioSender(side, sender);
            if (success)
            {
                LogManager.LogWithCode(_logger, 85021, new object[3] { side, sender, sender.GetHashCode() });
            }
            else
            {
                LogManager.LogWithCode(_logger, 85022, new object[3] { side, sender, sender.GetHashCode() });
            }
            return success;
		}

        public bool ConnectVideoReceiver(CallParty side, Media.IVideoReceiver receiver)
        {
			bool success = _session.ConnectVideoReceiver(side, receiver);
			if (success)
			{
				LogManager.LogWithCode(_logger, 85070, new object[3] { side, receiver, receiver.GetHashCode() });
			}
			else
			{
				LogManager.LogWithCode(_logger, 85071, new object[3] { side, receiver, receiver.GetHashCode() });
			}
			return success;
		}

        public bool DisconnectVideoReceiver(CallParty side, Media.IVideoReceiver receiver)
        {
			bool success = _session.DisconnectVideoReceiver(side, receiver);
			if (success)
			{
				LogManager.LogWithCode(_logger, 85072, new object[3] { side, receiver, receiver.GetHashCode() });
			}
			else
			{
				LogManager.LogWithCode(_logger, 85073, new object[3] { side, receiver, receiver.GetHashCode() });
			}
			return success;
		}
		#endregion

		/// <summary>
		/// The null guard makes repeated calls harmless, and detaching the handler stops later
		/// sub-session state reports from reaching SetSessionState.
		/// </summary>
		private void CloseSubSession()
        {
            if (_session == null)
            {
                return;
            }
            _session.Close();
            _session.SessionStateChanged -= Session_SessionStateChanged;
        }
        internal event EventHandler Closed;
        private void OnClosed()
        {
            LogManager.LogWithCode(_logger, 85028);
            Closed?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Marks the sub-session Aborted before it hangs up the legs.
        /// </summary>
        public void CloseWithHangUp()
        {
            lock (_sessionVariables.Sync)
            {
                LogManager.LogWithCode(_logger, 85013);
                _session.SetSessionState(SessionState.Aborted, 0, null);
                _session.CloseWithHangUp();
            }
        }
        /// <summary>
        /// Raises Closed before taking the lock, then closes the sub-session and sets Aborted
        /// through the normal state path.
        /// </summary>
        public void Close()
        {
            LogManager.LogWithCode(_logger, 85014);
            OnClosed();
            lock (_sessionVariables.Sync)
            {
                CloseSubSession();
                SetSessionState(SessionState.Aborted);
            }
        }
        internal event EventHandler<LogEventArgs> LogWrite;
        /// <summary>
        /// Relies on the enum order: any creation mode ranked above Normal counts as a transfer.
        /// </summary>
        public bool IsTransferredSession => SessionCreationMode > SessionCreationMode.Normal;
        public SessionCreationMode SessionCreationMode { get; private set; }
        public ISessionCall Caller => _sessionVariables.Caller;
        public ISessionCall Callee => _sessionVariables.Callee;
        public RedirectionInfo RedirectionInfo => _session.RedirectionInfo;
        /// <summary>
        /// Null when the sub-session is not a SwitchSession.
        /// </summary>
        public RelaySession RelaySession
        {
            get
            {
                if (_session is SwitchSession sS)
                {
                    return sS.RelaySession;
                }
                return null;
            }
        }
        public string MasterSessionID { get; private set; }
        public string ParentSessionID { get; private set; }
        public string SessionID { get; private set; }
        public string TransferredSessionID { get; private set; }
        public string TransferredSessionID2 { get; private set; }
        public SessionState SessionState { get; private set; }
        public CallInfo CallerInfo { get; private set; }
        public CallInfo CalleeInfo { get; private set; }
        public DateTime StartTime { get; private set; }
        public TimeSpan StateDuration { get; private set; }
        /// <summary>
        /// Adds the live ringing span to the stored total; entering ringing 8 s ago with a stored 0
        /// reads as 8 s.
        /// </summary>
        public TimeSpan RingDuration
        {
            get
            {
                lock (_sessionVariables.Sync)
                {
                    TimeSpan result = _ringDurationSum;
                    if (SessionState.IsRinging())
                    {
                        result += DateTime.Now.Subtract(_lastStateTime);
                    }
                    return result;
                }
            }
        }
        /// <summary>
        /// Example: 30 s of earlier talk plus 20 s in the current InCall state reads as 50 s;
        /// outside InCall only the stored total is returned.
        /// </summary>
        public TimeSpan TalkDuration
        {
            get
            {
                lock (_sessionVariables.Sync)
                {
                    TimeSpan result = _talkDurationSum;
                    if (SessionState == SessionState.InCall)
                    {
                        result += DateTime.Now.Subtract(_lastStateTime);
                    }
                    return result;
                }
            }
        }
        SessionCreationMode IUpperSession.SessionCreationMode => SessionCreationMode;

        /// <summary>
        /// Does nothing unless the sub-session is a SwitchSession.
        /// </summary>
        public void SwitchSubsession()
        {
            if (_session is SwitchSession sS)
            {
                sS.SwitchSubsession();
            }
        }
        #region Misc

        /// <summary>
        /// Two sessions are equal exactly when their SessionIDs match, whatever their legs or
        /// state.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CallSession otherCallSession))
            {
                return false;
            }
            if (!SessionID.Equals(otherCallSession.SessionID))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Hashes the same SessionID that Equals compares, so hash-based collections stay
        /// consistent.
        /// </summary>
        public override int GetHashCode()
        {
            return SessionID.GetHashCode();
        }

        /// <summary>
        /// Formats as session ID, caller extension and callee extension joined by hyphens.
        /// </summary>
        public override string ToString()
        {
            return (SessionID + "-" + Caller.Owner.ExtensionID + "-" + Callee.Owner.ExtensionID);
        }
        #endregion
    }
}
