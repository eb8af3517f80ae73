using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Client side of the subscribe plugin.
    /// </summary>
    public class SubscribeUAC : IUACExtension, ISubscribeSenderUA
    {
        private MessageFactory _messageFactory;
        private IIDFactory _idGenerator;
        private SubscriptionContainer _subscriptionContainer;
        private IDialogContainer _dialogContainer;
        private ITransactionContainer _transactionContainer;
        private ISubscriptionManager _subscriptionManager;
        private UAInstanceContainer _uaContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubscribeUAC"/> class.
        /// </summary>
        /// <param name="container">The object that can provide the dependencies of the class.</param>
        public SubscribeUAC(DependencyContainer container)
        {
            _idGenerator = container.Resolve<IIDFactory>();
            _messageFactory = container.Resolve<MessageFactory>();
            _dialogContainer = container.Resolve<IDialogContainer>();
            _subscriptionContainer = container.Resolve<SubscriptionContainer>();
            _transactionContainer = container.Resolve<ITransactionContainer>();
            _subscriptionManager = container.Resolve<ISubscriptionManager>();
            _uaContainer = container.Resolve<UAInstanceContainer>();

            _subscriptionManager.RefreshTimerElapsed += SubscriptionManager_RefreshTimerElapsed;
            _transactionContainer.TransactionError += TransactionContainer_TransactionError;
        }

        /// <summary>
        /// Gets or sets the <see cref="IUserAgentLayer"/> object of the plugin.
        /// </summary>
        public IUserAgentLayer UserAgent { get; set; }

        /// <summary>
        /// Determines if the plugin should handle a response.
        /// </summary>
        /// <param name="resp">The response that should be checked.</param>
        /// <returns>true if the plugin can handle the response.</returns>
        public bool CanHandleResponse(Response resp)
        {
            return SIPMessageUtils.IsResponse(resp, SIPMethod.SUBSCRIBE);
        }

        /// <summary>
        /// Handles a response.
        /// </summary>
        /// <param name="resp">The response to handle.</param>
        public void HandleResponse(Response resp)
        {
            // A response that yields no pending dialog key cannot be matched to any subscription,
            // so it is dropped.
            PendingDialogID pendingDialogID = PendingDialogID.CalculateFromSIPMessage(resp);
            if (pendingDialogID == null)
                return; //Something is wrong, we can't handle it properly

            // A subscription that is still registered as initial means this answers the first
            // SUBSCRIBE; otherwise the response is treated as a refresh.
            Subscription subscription = _subscriptionContainer.GetInitial(pendingDialogID);
            if (subscription != null)
            {
                //initial subscribe response arrived
                HandleInitialSubscriptionResponse(resp, subscription);
            }
            else
            {
                //subscription refresh resonse arrived
                HandleSubscriptionRefreshResponse(resp);
            }
        }

        /// <summary>
        /// Sends an initial SUBSRIBE request.
        /// </summary>
        /// <param name="subscription">The new subscription.</param>
        public void SendInitialSubscribeRequest(Subscription subscription)
        {
            SIPAddress toAddress;
            // A phone number replaces the user part of the account address; the host is taken from
            // the account. Without one, the account itself is the target.
            if (!string.IsNullOrEmpty(subscription.PhoneNumber))
            {
                toAddress = new SIPAddress(subscription.PhoneNumber, subscription.PhoneNumber, subscription.Account.Address);
            }
            else
            {
                toAddress = subscription.Account;
            }


            Request request = _messageFactory.GenerateRequest(new Method(SIPMethod.SUBSCRIBE), subscription.ID,
                _idGenerator.CreateBranch(), 1, subscription.Account, _idGenerator.CreateFromTag(),
                toAddress, subscription.ContactAddress, subscription.TransportInfo);

            request.AddHeader(new ExpiresHeader(subscription.Expires));
            request.AddHeader(new EventHeader(new EventType(subscription.EventType)));

            PendingDialogID pendingDialogID = PendingDialogID.CalculateFromSIPMessage(request);
            TransactionID transactionID = TransactionID.GetTransactionID(request);
            // The temporary dialog ID has an empty remote tag until the 2xx response supplies it.
            // An existing ID is kept, as on a resend after 423.
            if (subscription.DialogID == null)
            {
                subscription.DialogID = new DialogID(pendingDialogID.CallID, string.Empty, pendingDialogID.Tag);
            }
            // The subscription is registered under both the pending dialog and the transaction, so
            // a response or a transaction error can find it.
            _subscriptionContainer.AddInitial(pendingDialogID, transactionID, subscription);

            _uaContainer.AddByTransaction<IUserAgentInstance>(request, subscription.Owner);
            UserAgent.TransmitMessage(request);
        }

        /// <summary>
        /// Refreshes a subscription.
        /// </summary>
        /// <param name="subscription">The subscription to refresh.</param>
        public void RefreshSubscription(Subscription subscription)
        {
            SendMidDialogSubscribeRequest(subscription);
            
        }

        /// <summary>
        /// Unsubscribe from the event.
        /// </summary>
        /// <param name="subscription">The subscription to unsubscribe.</param>
        public void Unsubscribe(Subscription subscription)
        {
            // An Expires of zero in the refresh asks the notifier to end the subscription.
            subscription.SetExpires(0);
            SendMidDialogSubscribeRequest(subscription);
        }

        /// <summary>
        /// Creates a non-initialized subscription that is not ready to send SUSBCRIBE request.
        /// </summary>
        /// <param name="owner">The owner user agent of the subscription.</param>
        /// <param name="account">The SIP account to subscribe.</param>
        /// <param name="contact">The contact of the subscriber.</param>
        /// <param name="transportInfo">The subscriber's transport info.</param>
        /// <param name="eventType">The event type that should be observed by the subscription.</param>
        /// <param name="phoneNumber">The phone number to subscribe (if it is not set, the user part of the SIP account is used instead).</param>
        /// <returns>the created subscription.</returns>
        public Subscription CreateNewSubscription(IUserAgentInstance owner, SIPAddress account, SIPAddress contact, TransportInfo transportInfo, 
            string eventType, string phoneNumber = "")
        {
            return _subscriptionManager.CreateNewSubscription(owner, account, contact, transportInfo, eventType, SIPDialogSide.UAC, phoneNumber);
        }

        private void SendMidDialogSubscribeRequest(Subscription subscription)
        {
            // Before the initial SUBSCRIBE has a dialog, a refresh or unsubscribe sends nothing.
            if (subscription.DialogID == null)
                return;

            ISIPDialog dialog = _dialogContainer.TryGetDialog(subscription.DialogID);
            if (dialog == null)
                return;

            Request request = _messageFactory.GenerateMidDialogRequest(dialog, new Method(SIPMethod.SUBSCRIBE), subscription.TransportInfo);
            request.AddHeader(new ExpiresHeader(subscription.Expires));
            request.AddHeader(new EventHeader(new EventType(subscription.EventType)));
            
            _uaContainer.AddByTransaction<IUserAgentInstance>(request, subscription.Owner);
            UserAgent.TransmitMessage(request);
        }

        private void HandleInitialSubscriptionResponse(Response resp, Subscription subscription)
        {
            int statusCode = resp.StatusLine.StatusCode;
            
            // On a 2xx response the server's Expires overrides the requested value, and the real
            // dialog ID replaces the temporary one.
            if (statusCode >= 200 && statusCode < 300)
            {
                //2xx response
                var expiresHeader = resp.GetHeader(HeaderType.Expires) as ExpiresHeader;
                if (expiresHeader != null)
                {
                    subscription.SetExpires(expiresHeader.DeltaSeconds);
                }
                var dialogID = DialogID.UACCalculateFromSIPMessage(resp);
                subscription.DialogID = dialogID;
                _subscriptionContainer.AddSubscription(subscription);
                // Neutral marks a subscription accepted with no NOTIFY yet. A NOTIFY that arrived
                // before the 2xx has already set Active or Pending, and that state is kept.
                if (subscription.State != SubscriptionState.Active && subscription.State != SubscriptionState.Pending)
                    subscription.SetState(SubscriptionState.Neutral);
            }
            if (statusCode == SIPStatusCode.BadEvent)
            {
                subscription.SetState(SubscriptionState.BadEvent);
            }
            
            //Initial subscription phase finished
            var pendingDialogID = PendingDialogID.CalculateFromSIPMessage(resp);
            // The initial entry is removed for every final status, including errors, so later
            // responses in this dialog are handled as refreshes.
            _subscriptionContainer.RemoveInitial(pendingDialogID);

            // This runs after the initial entry is removed, because the resend registers a new
            // one.
            if (statusCode == SIPStatusCode.IntervalTooBrief)
            {
                HandleIntervalTooBrief(resp, subscription);
            }
        }

        private void HandleSubscriptionRefreshResponse(Response resp)
        {
            int statusCode = resp.StatusLine.StatusCode;
            var transactionID = TransactionID.GetTransactionID(resp);
            if (transactionID == null)
                return;
            var transaction = _transactionContainer.GetTransaction(transactionID);
            if (transaction == null)
                return;
            // The event id and type come from the stored request, since the response itself may
            // not repeat the Event header.
            int eventID = EventIDEx.GetEventID(transaction.RequestMessage);
            string eventType = EventIDEx.GetEventType(transaction.RequestMessage);
            var dialogID = DialogID.UACCalculateFromSIPMessage(resp);
            if (dialogID == null)
                return; //something is wrong

            var subscriptionID = new SubscriptionID(dialogID, eventID, eventType);
            var subscription = _subscriptionContainer.GetSubscription(subscriptionID);
            if (subscription == null)
                return; //We do not handle it

            // A 423 restarts with an initial SUBSCRIBE at the server's minimum interval instead of
            // updating the existing one.
            if (statusCode == SIPStatusCode.IntervalTooBrief)
            {
                HandleIntervalTooBrief(resp, subscription);
                return;
            }

            var expiresHeader = resp.GetHeader(HeaderType.Expires) as ExpiresHeader;
            if (expiresHeader != null)
            {
                subscription.SetExpires(expiresHeader.DeltaSeconds);
            }
            // A 481 means the notifier no longer knows the subscription, so it ends locally.
            if (statusCode == SIPStatusCode.CallTransactionDoesNotExist)
            {
                subscription.SetState(SubscriptionState.Terminated);
            }
        }

        private void HandleIntervalTooBrief(Response resp, Subscription subscription)
        {
            var minExpiresHeader = resp.GetHeader(HeaderType.MinExpires) as MinExpires;
            // Without Min-Expires there is no interval to retry with, so the subscription ends.
            if (minExpiresHeader == null)
            {
                subscription.SetState(SubscriptionState.Terminated);
                return;
            }

            subscription.SetExpires(minExpiresHeader.DeltaSeconds);

            SendInitialSubscribeRequest(subscription);
        }

        private void SubscriptionManager_RefreshTimerElapsed(object sender, GenericEventArgs<Subscription> e)
        {
            Subscription subscription = e.Item;
            
            if (subscription.Side == SIPDialogSide.UAS)
                return;

            // A refresh timer firing while still Neutral means no NOTIFY arrived after the 2xx, so
            // the subscription is ended rather than refreshed.
            if (subscription.State == SubscriptionState.Neutral)
            {
                //There was no notify after successful subscription request.
                subscription.SetState(SubscriptionState.Terminated);
                return;
            }

            RefreshSubscription(subscription);
        }

        private void TransactionContainer_TransactionError(object sender, TransactionErrorEventArgs e)
        {
            //Transaction error handling is only relevant for NOTIFY and SUBSCRIBE requests.
            var request = e.Transaction.RequestMessage;
            if (request.RequestLine.Method.Token != SIPMethod.NOTIFY && request.RequestLine.Method.Token != SIPMethod.SUBSCRIBE)
                return;
            // When the failed transaction belonged to an initial SUBSCRIBE, removing the pending
            // entry is all that happens; otherwise the refreshed subscription is terminated.
            if (!_subscriptionContainer.RemoveInitial(e.Transaction.TransactionID))
            {
                //We are talking about a subscription refresh request/response here
                var dialogID = DialogID.UACCalculateFromSIPMessage(request);
                if (dialogID == null)
                    return;

                int eventID = EventIDEx.GetEventID(request);
                string eventType = EventIDEx.GetEventType(request);
                if (eventType == null)
                    return;

                var subscriptionID = new SubscriptionID(dialogID, eventID, eventType);
                var subscription = _subscriptionContainer.GetSubscription(subscriptionID);
                if (subscription != null)
                    subscription.SetState(SubscriptionState.Terminated);
            }
        }
    }
}
