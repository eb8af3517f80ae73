/*
 * Coordinates INVITE handling for one SIP call through the call's request scheduler.
 * SendInitialInvite, SendReInvite and incoming INVITEs each wrap the work in a task. Each task is
 * enqueued under Call.Sync, and then the scheduler is asked to start the next request. Responses
 * and ACKs, both outgoing and incoming, are routed by a CallRequestTaskID to the matching task,
 * and the task then calls back into the events raised here. When the scheduler advances, the
 * manager keeps track of the INVITE task now running. That task supplies a missing Call-ID or
 * CSeq, and when an INVITE task finishes, InviteFinished is raised. Close detaches the scheduler
 * and retransmitter handlers attached in the constructor.
 */
using Ozeki.Common;
using Ozeki.Media;
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Sends and receives SIP messages related to call setup.
    /// </summary>
    internal class ScheduledInviteManager : BaseCallManager, IInviteManager, ISIPInviteReceiver, IInviteReceiver, ISIPReceiver<InviteArgs, InviteResponseArgs>, IAckReceiver, ISIPInviteManager
    {
        private SIPCall _call;
        private IInviteSenderUA _inviteSenderUA;
        /// <summary>
        /// Holds the INVITE task the scheduler started most recently. It is null while a non-INVITE
        /// task runs.
        /// </summary>
        private ICallRequestTask _currentRequest;

        /// <summary>
        /// Highest CSeq accepted from responses to outgoing INVITEs. It is read and advanced by
        /// InviteSenderTask.
        /// </summary>
        public int LastUACCSeq { get; set; }

        public int LastUASCSeq { get; set; }


        public ILog Logger { get; private set; }
        public LocalOrigin Origin { get; private set; }
        public string SessionName { get; private set; }
        public ACKContainer AckContainer { get; private set; }
        public Response2xxRetransmitter ResponseRetransmitter { get; private set; }

        public void OnInviteResponseReceived(InviteResponseArgs args)
        {
            EventHandler<InviteResponseArgs> handler = InviteResponseReceived;

            if (handler != null)
                handler(this, args);
        }

        public void OnInitialInviteReceived(InviteArgs args)
        {
            EventHandler<InviteArgs> handler = InitialInviteReceived;

            if (handler != null)
                handler(this, args);
        }

        public void OnAckReceived2(AckArgs args)
        {
            EventHandler<AckArgs> handler = AckReceived;

            if (handler != null)
                handler(this, args);
        }

        /// <summary>Raised when the INVITE request in an incoming SIP call is received.</summary>
        public event EventHandler BeginCallIndication;

        /// <summary>Raised when the INVITE request in an incoming call is received.</summary>
        public event EventHandler<InviteArgs> InitialInviteReceived;

        /// <summary>Raised when a response to an outgoing INVITE is received.</summary>
        public event EventHandler<InviteResponseArgs> InviteResponseReceived;

        /// <summary>Raised when an INVITE request is received as part of a SIP call.</summary>
        public event EventHandler<InviteArgs> ReInviteReceived;

        /// <summary>Raised when an ACK is received.</summary>
        public event EventHandler<AckArgs> AckReceived;

        /// <summary>Raised when a call setup request finished.</summary>
        public event EventHandler InviteFinished;

        public ScheduledInviteManager(IInternalSIPCall args, SIPCall call)
            : base(args)
        {
            _call = call;
            Logger = LogManager.GetLogger(args.Logger.Name + ".INVITE");
            _inviteSenderUA = args.DependencyContainer.Resolve<IInviteSenderUA>();

            // The ACK container is named after this manager's logger.
            AckContainer = new ACKContainer(Logger.Name);

            ResponseRetransmitter = new Response2xxRetransmitter();
            // Retransmitted 2xx responses are sent through the INVITE sender UA under the call's
            // lock.
            ResponseRetransmitter.ResponseRetransmission += R2xxRetransmitter_ResponseRetransmission;

            Call.CallRequestScheduler.NextRequest += CallRequestScheduler_NextRequest;
            Call.CallRequestScheduler.RequestFinished += CallRequestScheduler_RequestFinished;

            var instanceInfo = args.DependencyContainer.Resolve<Media.IMediaDescriptionFactory>();
            SessionName = instanceInfo.SessionName;

            var sdpFactory = args.DependencyContainer.Resolve<Media.ISDPFactory>();
            var sessionVersion = sdpFactory.GenerateSessionVersion();
            // The SDP origin uses "-" as user name and the generated session version as both
            // session id and version. Its address is the local transport endpoint's address.
            Origin = new Media.LocalOrigin("-", sessionVersion.ToString(), sessionVersion, call.BasicInfo.Owner.InstanceInfo.Transport.LocalEndPoint.Address.ToString());
        }

        /// <summary>
        /// Expects SetIncomingCallArgs to have stored the incoming INVITE first, since that stored
        /// value is what gets queued.
        /// </summary>
        public void BeginIncomingCall(UserSIPInfo info)
        {
            OnInviteReceived(IncomingInviteArgs, false);
        }

        public bool SendInitialInvite(InviteArgs args)
        {
            lock (this.Call.Sync)
            {
                var task = new InitialInviteSenderTask(Call, this, args, _call);
                Call.CallRequestScheduler.EnqueueRequest(task);
            }

            // Starting the next request runs outside the lock. Its result is what callers get
            // back, so false does not mean the task was discarded.
            return Call.CallRequestScheduler.TryStartNextRequest();
        }

        public bool SendReInvite(InviteArgs args)
        {
            lock (this.Call.Sync)
            {
                var task = new ReInviteSenderTask(Call, this, args, _call);
                Call.CallRequestScheduler.EnqueueRequest(task);
            }

            return Call.CallRequestScheduler.TryStartNextRequest();
        }

        /// <summary>
        /// Sends response to the last INVITE the call received.
        /// </summary>
        public bool SendResponse(InviteResponseArgs args)
        {
            CallRequestTaskID id;

            lock (this.Call.Sync)
            {
                // correct missing callID and cSeq in response
                id = new CallRequestTaskID("INVITE", args.CSeq, args.CallID, false);

                // For example, if args.CSeq is 0 and the current INVITE task has CSeq 3, the
                // lookup uses 3. With no current INVITE task, the lookup falls back to an empty
                // Call-ID and CSeq 0.
                if (string.IsNullOrEmpty(id.CallID))
                    id.CallID = (_currentRequest != null) ? _currentRequest.RequestID.CallID : string.Empty;

                if (args.CSeq == 0)
                    id.CSeq = (_currentRequest != null) ? _currentRequest.RequestID.CSeq : 0;
            }

            // The lookup and the task's handling run outside the call's lock. The method returns
            // false only when no task matches the ID.
            ICallRequestTask task = Call.RequestContainer.GetRequest( id );

            if (task == null)
                return false;

            task.OnResponseReceived(args);

            return true;
        }

        /// <summary>
        /// Sends the specified ACK to the last INVITE the call received.
        /// </summary>
        public bool SendACK(AckArgs args)
        {
            CallRequestTaskID id;

            lock (this.Call.Sync)
            {
                // correct missing callID and cSeq in ACK
                id = new CallRequestTaskID("INVITE", args.CSeq, args.CallID, true);

                if (string.IsNullOrEmpty(id.CallID))
                    id.CallID = (_currentRequest != null) ? _currentRequest.RequestID.CallID : string.Empty;

                if (args.CSeq == 0)
                    id.CSeq = (_currentRequest != null) ? _currentRequest.RequestID.CSeq : 0;
            }

            ICallRequestTask task = Call.RequestContainer.GetRequest( id );

            if (task == null)
                return false;

            task.OnRequestReceived(args);

            return true;
        }
        
        /// <summary>
        /// Both event handler subscriptions made in the constructor are removed here. No further
        /// retransmissions or scheduler changes reach this manager after this point.
        /// </summary>
        public void Close()
        {
            LogManager.LogWithCode(Logger, 70033, "Closed");

            ResponseRetransmitter.ResponseRetransmission -= R2xxRetransmitter_ResponseRetransmission;

            Call.CallRequestScheduler.NextRequest -= CallRequestScheduler_NextRequest;
            Call.CallRequestScheduler.RequestFinished -= CallRequestScheduler_RequestFinished;
        }

        private void OnInviteFinished()
        {
            LogManager.LogWithCode(Logger, 70033, "Request finished");

            var handler = InviteFinished;

            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #region INVITE receiving handling
        public InviteArgs IncomingInviteArgs { get; private set; }

        /// <summary>
        /// Headers are first converted to invite arguments by the call, then queued like any other
        /// incoming INVITE.
        /// </summary>
        public void OnInviteReceived(InviteHeaders headers, bool reInvite)
        {
            var args = Call.ConvertInviteHeaders(headers);
            OnInviteReceived(args, reInvite);
        }

        public void OnInviteReceived(InviteArgs args, bool reInvite)
        {
            lock (this.Call.Sync)
            {
                InviteReceiverTask task = new InviteReceiverTask(Call, this, args, _call, reInvite);
                Call.CallRequestScheduler.EnqueueRequest(task);
            }

            Call.CallRequestScheduler.TryStartNextRequest();
        }

        /// <summary>
        /// Reached from the receiver task for INVITEs that arrive within an existing call.
        /// </summary>
        public void OnRequestReceived(InviteArgs args)
        {
            var handler = ReInviteReceived;

            if (handler != null)
                handler(this, args);
        }

        public void OnResponseReceived(InviteResponseArgs args)
        {
            // Uses the true flag and SIPRequestContainer, so only tasks of INVITEs this side sent
            // can receive the response.
            CallRequestTaskID id = new CallRequestTaskID("INVITE", args.CSeq, args.CallID, true);
            ICallRequestTask task;
            // Under the call's lock, so a response that arrives while the INVITE is being sent
            // finds its task registered.
            lock (this.Call.Sync)
                task = Call.SIPRequestContainer.GetRequest(id);

            if (task == null)
                return;

            task.OnResponseReceived(args);
        }

        public void OnAckReceived(AckArgs args)
        {
            // Incoming ACKs use the false flag and RequestContainer, which finds the task of a
            // received INVITE.
            CallRequestTaskID id = new CallRequestTaskID("INVITE", args.CSeq, args.CallID, false);
            ICallRequestTask task = Call.RequestContainer.GetRequest(id);

            if (task == null)
                return;

            task.OnRequestReceived(args);
        }

        #endregion

        #region Incoming Call

        #region BeginCallIndication Event

        internal void OnBeginCallIndication()
        {
            var handler = this.BeginCallIndication;

            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Store the INVITE to answer when the Answer method is called.
        /// </summary>
        public void SetIncomingCallArgs(InviteArgs incomingInviteArgs)
        {
            IncomingInviteArgs = incomingInviteArgs;
        }

        #endregion

        #region Event Handlers

        private void R2xxRetransmitter_ResponseRetransmission(object sender, Ozeki.Common.GenericEventArgs<Response> e)
        {
            lock (this.Call.Sync)
            {
                _inviteSenderUA.SendSIPMessage(e.Item);
            }
        }

        private void CallRequestScheduler_NextRequest(object sender, Ozeki.Common.GenericEventArgs<ICallRequestTask> e)
        {
            lock (this.Call.Sync)
            {
                // Store the current task, CallReqeustScheduler does not provide direct access to it
                if (e.Item.Type != "INVITE")
                {
                    _currentRequest = null;
                    return;
                }

                _currentRequest = e.Item;
            }
        }

        private void CallRequestScheduler_RequestFinished(object sender, Ozeki.Common.GenericEventArgs<ICallRequestTask> e)
        {
            // Non-INVITE requests finishing do not raise InviteFinished.
            if (e.Item.Type != "INVITE")
                return;

            OnInviteFinished();
        }

        #endregion
        
    }
}
