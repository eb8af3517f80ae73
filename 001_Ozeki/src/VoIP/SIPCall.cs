/*
 * Represents one SIP call and gives each SIP method type (INVITE/ACK, BYE, CANCEL, REFER, MESSAGE,
 * INFO) to its own manager object. The shared constructor builds the call's logger, queues,
 * schedulers and NAT settings, then registers each manager in a private container under its
 * receiver interfaces so GetManager can find it by type. The incoming and outgoing constructors
 * chain to it and then add the dialog identity and dial details. At run time, transaction
 * callbacks update the pending request container under the Sync lock or turn timeouts into call
 * errors. A call state that counts as ended closes the managers and clears the queues.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System;
using System.Diagnostics.Eventing;
using Ozeki.Network;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
	public class SIPCall : BaseAbstractCall, IBaseSIPCall, ICallIdentifier, IInternalSIPCall
	{
        /// Use to label what kind of constructor was used to create the object instance for logging purposes.  
        string _constuctionLabel;
        /// Store DialogID.
        DialogID _dialogID;
        /// Manage message dependency.
        DependencyContainer _ownContainer;
        /// Store invite.
		ScheduledInviteManager _inviteManager;
        /// Store refer.
		ScheduledReferManager _referManager;

        /// <summary>
        /// Taken from the external container in the constructor and used only by CreateLocalContact
        /// to swap the local address for a public one when NAT is on.
        /// </summary>
        IPublicAddressResolver _publicAddressResolver;

        /// Standard constructor.
        public SIPCall(IExtensionBase owner, SIPCallBasicInfo basicInfo,  MediaDescription md, DependencyContainer container)
        {
            // The logger name ends in the compact form of the call ID, and the event queue and
            // request scheduler below reuse that name.
            var logger = LogManager.GetLogger("SIP.Call." + SIPLogSource.GetCompactCallID(basicInfo.CallID));
            CallID = basicInfo.CallID;
            IsIncoming = basicInfo.IsIncoming;
            Owner = owner;
            CallStateManager = new CallStateManager(logger);
            // Close removes this handler again, so a closed call stops reacting to further state
            // changes.
            CallStateManager.CallStateChanged += CallStateManager_CallStateChanged;
            _publicAddressResolver = container.Resolve<IPublicAddressResolver>();

            // Private container for this call's own method managers, kept apart from the shared
            // container passed in; GetManager resolves only from this one.
            _ownContainer = new DependencyContainer();

            this.UserID = basicInfo.Owner.InstanceInfo.Identity.UserName;
            
            // Basic information frequently used by objects within the SIPCall.
            BasicInfo = basicInfo;
            DependencyContainer = container;
            Logger = logger;
            EventQueue = new CallEventQueue(logger.Name);
            RequestContainer = new CallRequestTaskContainer();
            SIPRequestContainer = new SIPCallRequestTaskContainer();
            CallRequestScheduler = new CallRequestScheduler(logger.Name, RequestContainer);
            
            Sync = new object();

            // Needs both transport endpoints; DetectNatConfiguration reads RemoteEndPoint.Address
            // without a null check when auto-detection is on. It comes first, because the SDP NAT
            // setting of the media description is derived from it.
            this.BasicInfo.SIPNatConfig = this.DetectNatConfiguration();
            // Media related changes.
            this.UpdateMediaDescription(md);
            
            // SIP service objects to handle method types.
            _inviteManager = new ScheduledInviteManager(this, this);
            // The same invite manager is registered under three interfaces, so a lookup by any of
            // them returns that one instance; each lambda returns the object built in this
            // constructor.
            _ownContainer.AddDependency<ISIPInviteReceiver>(() => _inviteManager, true);
            _ownContainer.AddDependency<IInviteReceiver>(() => _inviteManager, true);
            _ownContainer.AddDependency<IAckReceiver>(() => _inviteManager, true);
            this.Invite = _inviteManager;
            
            this.Bye = new ByeManager(this);
            _ownContainer.AddDependency<IByeReceiver>(() => Bye, true);
            
            this.Cancel = new CancelManager(this);
            _ownContainer.AddDependency<ICancelReceiver>(() => Cancel, true);

            _referManager = new ScheduledReferManager(this);
            this.Transfer = _referManager;
            _ownContainer.AddDependency<ISIPReferReceiver>(() => _referManager, true);

            var message = new InDialogInstantMessageManager(this);
            this.Message = message;
            _ownContainer.AddDependency<IInstantMessageReceiver>(() => message, true); 
            
            var info = new InfoManager(this);
            this.Info = info;
            _ownContainer.AddDependency<IInfoReceiver>(() => info, true); 
        }

        /// Use for incoming call setup. Automatically configures call by standard call setup flow.
        public SIPCall(IExtensionBase owner, DialogID dialogID, SIPCallBasicInfo callBasicInfo, InviteHeaders headers, DependencyContainer container) : this(owner, callBasicInfo, headers.MediaDescription, container)
        {            
            // For debuging purposes.
            _constuctionLabel = "Incoming call";
            // This runs after the chained constructor, so BasicInfo is already set and
            // ConvertInviteHeaders can read the owner's header mapper and NAT config from it.
            InviteArgs inviteArgs = ConvertInviteHeaders(headers);

            this.DialogID = dialogID;
            // An incoming call already has its dialog ID, so the pending ID is built from it in
            // the UAS role rather than passed in.
            this.PendingDialogID = PendingDialogIDEx.AsUASPendingDialogID(this.DialogID);
            this.DialInfo = ExDialInfo.ToDialInfo(inviteArgs.DialInfo);
            
            _inviteManager.SetIncomingCallArgs(inviteArgs);
            this.CallerIDAsCaller = inviteArgs.DialInfo.CallerID;
        }

        /// Use for outgoing call setup. Automatically configures called by standard call setup flow.  
        public SIPCall(IExtensionBase owner, PendingDialogID pDialogID, SIPCallBasicInfo callBasicInfo, DialInfo dialInfo, DependencyContainer container) : this(owner, callBasicInfo, md: null, container: container)
        {
            _constuctionLabel = "Outgoing call";

            this.PendingDialogID = pDialogID;
            this.DialInfo = dialInfo;
            this.CallerIDAsCaller = callBasicInfo.Owner.InstanceInfo.Identity.UserName;
            // Outgoing calls are built with a null media description, so UpdateMediaDescription
            // returned early and never set SDPNatConfig; here it copies the SIP-level NAT setting
            // found by DetectNatConfiguration.
            this.BasicInfo.SDPNatConfig = BasicInfo.SIPNatConfig;
        }
                        
        public override string ToString()
        {
            StringBuilder ret = new StringBuilder();
            ret.Append(this.Owner.ToString());
            ret.Append("; " + _constuctionLabel);
            ret.Append("; ID:" + CallID);
            return ret.ToString();
        }
        
        /////////////////////////////////////
        // Basic information dynamic
        /////////////////////////////////////
        /// Used to match to "auth-int" challange.
        public string Nonce { get; set; }


        public event EventHandler DialogIDChanged;
        public PendingDialogID PendingDialogID { get;  set; }
        
        /// <summary>
        /// Each assignment raises DialogIDChanged, even if the new value equals the old one; the
        /// handler is copied to a local first so it cannot turn null between the check and the
        /// call.
        /// </summary>
        public DialogID DialogID
        {
            get { return _dialogID; }
            set
            {
                _dialogID = value;
                EventHandler handler = this.DialogIDChanged;
                if (handler != null) handler(this, new EventArgs());
            }
        }
        
        /// Store basic information about the running call.
        public SIPCallBasicInfo BasicInfo { get; private set; }
        
        /// After sending the initial invite on an outbound call this property contains the id of the transaction created by that INVITE.
        public TransactionID InitialInviteTransactionID { get; set; }

        public DependencyContainer DependencyContainer { get; private set; }

        /////////////////////////////////////
        // Thread-Work related items.
        /////////////////////////////////////
        /// Use to write to log.
        public ILog Logger { get; private set; }
        /// <summary>
        /// Lock object held by OnOutgoingRequestAuthenticated and OnTransactionTerminated while
        /// they change SIPRequestContainer.
        /// </summary>
        public object Sync { get; private set; }
        public string UserID { get; private set; }
        /// Schedules Aggregated Request Tasks. 
        public CallRequestScheduler CallRequestScheduler { get; private set; }
        /// Collects deplayed requests.
        public CallRequestTaskContainer RequestContainer { get; private set; }        
        public SIPCallRequestTaskContainer SIPRequestContainer { get; private set; }
        public CallEventQueue EventQueue { get; private set; }

        /////////////////////////////////////
        // Method/Property 
        /////////////////////////////////////
        public SIPAddress CreateLocalContact(string ownerID)
        {
            IPEndPoint localEndPoint = BasicInfo.TransportInfo.LocalEndPoint;
            IPEndPoint remoteEndPoint = BasicInfo.TransportInfo.RemoteEndPoint;

            var hostPort = string.Format("{0}:{1}", localEndPoint.Address, localEndPoint.Port);

            if (BasicInfo.SIPNatConfig.UseNat)
            {
                string publicIP = _publicAddressResolver.GetPublicIP(
                    localEndPoint.Address.ToString(),
                    remoteEndPoint.Address.ToString(),
                    BasicInfo.SIPNatConfig);
                if(publicIP != null)
                    hostPort = string.Format("{0}:{1}", publicIP, localEndPoint.Port);
            }
            
            SIPAddress ret = new SIPAddress(BasicInfo.Owner.InstanceInfo.Identity.UserName, hostPort);            
            // UDP adds no parameter; any other protocol adds a transport parameter whose value is
            // the transport's token.
            if (BasicInfo.TransportInfo.Protocol != TransportType.Udp)
            {
                Transport trans = Transport.CreateTransport(BasicInfo.TransportInfo.Protocol);
                ret.Parameters.Add(new SIPParam("transport", trans.Token));
            }

            return ret;
        }
        
        public InviteArgs ConvertInviteHeaders(InviteHeaders headers)
        {
            var ownerInstance = BasicInfo.Owner;
            // The other party's SDP NAT setting is the owner's configured NAT config as is, not
            // the auto-detected value stored in BasicInfo.
            var args = ownerInstance.InboundCallHeaderMapper.Convert(headers);
            args.OtherPartySIPInfo = new UserSIPInfo
                {
                    Info = BasicInfo,
                    SDPNatConfig = ownerInstance.BaseConfig.NatConfig
                };
            
            return args;
        }

        public override bool Start()
        {
            // Begins the call through the invite manager; the result is always true, whatever
            // happens inside.
            _inviteManager.OnBeginCallIndication();
            return true;
        }

        /// <summary>
        /// Raised when an INVITE with Replaces names this call's dialog; the argument is the new
        /// call that takes this call's place.
        /// </summary>
        internal event EventHandler<SIPCall> Replaced;

        /// <summary>
        /// The new call takes this call's place; with hangUp this call is then ended with BYE.
        /// </summary>
        public void Replace(SIPCall call, bool hangUp)
        {
            // Subscribers hear about the new call before any BYE is sent, while this call's dialog
            // is still up.
            EventHandler<SIPCall> handler = Replaced;
            if (handler != null)
                handler(this, call);

            if (hangUp)
                Bye.SendBye();
        }

        public override UserSIPInfo GetSIPInfo()
        {
            return new UserSIPInfo
                {
                    Info = BasicInfo,
                    SDPNatConfig = BasicInfo.SDPNatConfig
                }; 
        }

        public override void UpdateMediaDescription(MediaDescription mediaDescription)
        {
            // The base update always runs first; a null description then returns early and leaves
            // the current SDPNatConfig unchanged.
            base.UpdateMediaDescription(mediaDescription);
            if (mediaDescription == null)
                return;

            var localAddress = BasicInfo.TransportInfo.LocalEndPoint.Address.ToString();
            var remoteAddress = string.Empty;

            // The remote endpoint may be missing here, so it is checked before use, unlike in
            // DetectNatConfiguration.
            if (BasicInfo.TransportInfo.RemoteEndPoint != null)
                remoteAddress = BasicInfo.TransportInfo.RemoteEndPoint.Address.ToString();
            // Only channel 0's remote media address is used for the SDP NAT decision.
            var channelAddress = mediaDescription.GetChannelRemoteAddress(0);

            BasicInfo.SDPNatConfig = LocalChannelHelper.DetectNatConfiguration(localAddress, remoteAddress, channelAddress, BasicInfo.SIPNatConfig);
        }

        public INatConfiguration DetectNatConfiguration()
        {
            INatConfiguration natConfig = BasicInfo.Owner.BaseConfig.NatConfig;

            if (natConfig == null)
                return new NatConfiguration(NatTraversalMethod.None);

            if (!natConfig.AutoDetect)
                return natConfig;

            var myAddress = BasicInfo.TransportInfo.LocalEndPoint.Address;
            var remoteAddress = BasicInfo.TransportInfo.RemoteEndPoint.Address;

            if (IPAddressExtensions.IsInSameSubnet(myAddress, remoteAddress))
                return new NatConfiguration(NatTraversalMethod.None);

            return natConfig;
        }

        /// <summary>
        /// The handler is removed first so the state changes made while closing cannot call Close
        /// again through CallStateManager_CallStateChanged.
        /// </summary>
        public void Close()
        {
            CallStateManager.CallStateChanged -= CallStateManager_CallStateChanged;  
            _inviteManager.Close();
            _referManager.Close();
            CallRequestScheduler.Close();
            
            SIPRequestContainer.Clear();
            RequestContainer.Clear();
            EventQueue.Clear();

            // Writes a fixed log code to this call's logger once shutdown is done.
            LogManager.LogWithCode(this.Logger, 70021);
        }

        public void OnTransactionError(Request request)
        {
            // A failed INVITE, BYE or CANCEL puts the call into a RequestTimedOut error with the
            // text "<method> timed out", such as "BYE timed out"; REFER is matched by its token
            // and marks the transfer as Failed; failures of other methods are ignored.
            if (request.RequestLine.Method.Type == MethodType.Invite ||
                request.RequestLine.Method.Type == MethodType.Bye ||
                request.RequestLine.Method.Type == MethodType.Cancel)
            {
                CallStateManager.SetCallError(CallError.RequestTimedOut, 0,
                    string.Format("{0} timed out", request.RequestLine.Method.Token), true);
            }
            else if (request.RequestLine.Method.Token == "REFER")
            {
                this._referManager.OnTransferStateChanged(new TransferStateChangedEventArgs(TransferState.Failed));
            }
        }

        public void OnOutgoingRequestAuthenticated(AuthRequestEventArgs e)
        {
            lock (Sync)
            {
                // Every authenticated resend becomes the tracked initial-INVITE transaction,
                // whatever its method, and it takes the original request's place in the container
                // so that transaction termination can later find it.
                InitialInviteTransactionID = TransactionID.GetTransactionID(e.AuthedRequest);
                SIPRequestContainer.Replace(e.OriginalRequest, e.AuthedRequest);
            } 
        }

        public void SetDialog(ISIPDialog dialog)
        {
            BasicInfo.Dialog = dialog;
        }

        public void OnTransactionTerminated(Request request, TransactionTermination transactionTermination)
        {
            // The method token is upper-cased so it matches the keys built for the stored request
            // tasks.
            string method = request.CSeq.Method.Token.ToUpper();
            lock (Sync)
            {
                // Both values of the final flag are removed, so the task is dropped whichever of
                // the two forms it was stored under.
                var task1 = new CallRequestTaskID(method, request.CSeq.Value, request.CallID.Value, true); 
                SIPRequestContainer.RemoveRequest(task1);

                var task2 = new CallRequestTaskID(method, request.CSeq.Value, request.CallID.Value, false);
                SIPRequestContainer.RemoveRequest(task2);
            }
        }

        public void OnErrorOccurred(CallError error, string reason)
        {
            // The enum's integer value also serves as the numeric error code passed on.
            CallStateManager.SetCallError(error, (int)error, reason, true);
        }

        void CallStateManager_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            // Cleanup runs before OnCallStateChanged, so handlers for an ended state already see a
            // closed call.
            if (CallStateEx.IsCallEnded(e.State))
                Close();
            this.OnCallStateChanged(e);
        }

        public T GetManager<T>() where T : class
        {
            try
            {
                // Any failure to resolve is turned into null, so callers must check the result
                // rather than catch.
                return _ownContainer.Resolve<T>();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
