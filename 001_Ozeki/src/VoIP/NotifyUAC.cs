using System.Collections.Generic;
using System.Globalization;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Client side of the Notify plugin.
    /// </summary>
    public class NotifyUAC : IUACExtension, INotifySenderUA
    {
        private readonly MessageFactory _messageFactory;
        private readonly SubscriptionContainer _subscriptionContainer;
        private readonly ISubscriptionManager _subscriptionManager;
        private readonly IDialogContainer _dialogContainer;
        private readonly object _sync;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyUAC"/> class.
        /// </summary>
        /// <param name="container">The object that can provide the dependencies of the class.</param>
        public NotifyUAC(DependencyContainer container)
        {
            _messageFactory = container.Resolve<MessageFactory>();
            _subscriptionContainer = container.Resolve<SubscriptionContainer>();
            _subscriptionManager = container.Resolve<ISubscriptionManager>();
            _dialogContainer = container.Resolve<IDialogContainer>();

            _sync = new object();

            _subscriptionManager.RefreshTimerElapsed += SubscriptionManager_RefreshTimerElapsed;
            _subscriptionManager.EventPackageSendIndication += SubscriptionManager_EventPackageSendIndication;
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
            return SIPMessageUtils.IsResponse(resp, SIPMethod.NOTIFY);
        }

        /// <summary>
        /// Handles a response.
        /// </summary>
        /// <param name="resp">The response to handle.</param>
        public void HandleResponse(Response resp)
        {
            //Nothing to do here at all.
        }

        /// <summary>
        /// Creates a new subscription.
        /// </summary>
        /// <param name="owner">Object that represents the owner of the subscription.</param>
        /// <param name="dialogID">The dialog ID of the subscription.</param>
        /// <param name="account">The SIP account of the subscriber.</param>
        /// <param name="contact">The contact address of the subscriber.</param>
        /// <param name="transportInfo">The transport info of the subscription.</param>
        /// <param name="eventType">The Event type of the SIP event that is subscribed.</param>
        /// <param name="expires">The expiration time of the subscription (in seconds).</param>
        /// <returns>The created subscription.</returns>
        public Subscription CreateSubscription(
            IUserAgentInstance owner,
            DialogID dialogID,
            SIPAddress account,
            SIPAddress contact,
            TransportInfo transportInfo,
            string eventType,
            int expires)
        {
            return _subscriptionManager.CreateActiveSubscription(owner, account, contact, transportInfo, eventType, SIPDialogSide.UAS, dialogID, expires);
        }

        /// <summary>
        /// Sends a NOTIFY request.
        /// </summary>
        /// <param name="subscriptionInfo">Informations about the subscription to notify.</param>
        /// <param name="contentType">The content type of the state information.</param>
        /// <param name="body">The state information that will be sent.</param>
        public void SendNotifyRequest(SubscriptionInfo subscriptionInfo, string contentType = null, string body = null)
        {
            // The dialog ID is rebuilt with the remote and local tags swapped, so the lookup key
            // matches how this side stored the subscription.
            SubscriptionID subID = new SubscriptionID(
                new DialogID(subscriptionInfo.SubscriptionID.CallID, subscriptionInfo.SubscriptionID.RemoteTag, subscriptionInfo.SubscriptionID.LocalTag),
                subscriptionInfo.EventID,
                subscriptionInfo.EventType
            );

            // An unknown subscription is ignored silently; no NOTIFY is sent and nothing is
            // reported to the caller.
            Subscription subscription = _subscriptionContainer.GetSubscription(subID);
            if (subscription == null)
                return;

            SendNotifyRequest(subscription, contentType, body);
        }

        /// <summary>
        /// Sends a NOTIFY request.
        /// </summary>
        /// <param name="subscription">The subscription that will be notified by the NOTIFY request.</param>
        /// <param name="contentType">The content type of the state information.</param>
        /// <param name="body">The state information that will be sent.</param>
        public void SendNotifyRequest(Subscription subscription, string contentType = null, string body = null)
        {
            // Without a live dialog there is no route for a mid-dialog request, so the
            // notification is dropped.
            ISIPDialog dialog = _dialogContainer.TryGetDialog(subscription.DialogID);
            if (dialog == null)
                return;

            var request = _messageFactory.GenerateMidDialogRequest(dialog, new Method(SIPMethod.NOTIFY), subscription.TransportInfo);
            var parameters = new List<string>();
            // An event id of zero means no id, and then the Event header carries no parameter.
            if (subscription.EventID != 0)
                parameters.Add(subscription.EventID.ToString(CultureInfo.InvariantCulture));
            var eventType = new EventType(subscription.EventType, parameters);
            request.AddHeader(new EventHeader(eventType));

            // The state is read and the Subscription-State header built under the same lock that
            // the timeout handler holds, so a NOTIFY cannot pair a stale state with a fresh
            // expiry.
            lock (_sync)
            {
                List<SubExParam> sParams = new List<SubExParam>();
                if (subscription.State == SubscriptionState.Terminated)
                {
                    // A terminated subscription adds a reason parameter only when a termination
                    // reason was recorded.
                    if (subscription.TerminationReason != null)
                        sParams.Add(SubExParam.Create(SubExpParamType.Reason, subscription.TerminationReason.Value.AsString()));
                }
                if (subscription.State == SubscriptionState.Active)
                {
                    // Only an active subscription reports its remaining lifetime; pending and
                    // terminated states carry no expires parameter.
                    int remainingExpires = subscription.GetRemainingExpires();
                    sParams.Add(SubExParam.Create(SubExpParamType.Expires, remainingExpires.ToString(CultureInfo.InvariantCulture)));
                }
                request.AddHeader(new SubscriptionStateHeader(subscription.State.AsString(), sParams));

            }
            // The body is attached only when a content type is given; a body passed without a
            // content type is not sent.
            if (contentType != null)
            {
                request.AddHeader(new ContentType(new VoIPMediaType(contentType)));
                request.SetBody(body);
            }

            UserAgent.TransmitMessage(request);
        }

        /// <summary>
        /// On the notifier side an expired refresh timer ends the subscription; the subscriber side
        /// is handled by SubscribeUAC, so UAC subscriptions are skipped here.
        /// </summary>
        private void SubscriptionManager_RefreshTimerElapsed(object sender, GenericEventArgs<Subscription> e)
        {
            Subscription subscription = e.Item;

            if (subscription.Side == SIPDialogSide.UAC)
                return;

            // The state is set without raising the event, the final NOTIFY is sent, and only then
            // is the event raised. Raising it first would let the manager remove the subscription
            // and end its dialog before the terminating NOTIFY could be built.
            lock (_sync)
            {
                subscription.SetState(SubscriptionState.Terminated, TerminationReason.Timeout, false);
                SendNotifyRequest(subscription);
                subscription.OnStateChanged();
            }
        }

        private void SubscriptionManager_EventPackageSendIndication(object sender, EventPackage e)
        {
            // The manager raises this event with the subscription as sender, so any other sender
            // is ignored.
            Subscription subscription = sender as Subscription;
            if (subscription == null)
                return;

            SendNotifyRequest(subscription, e.ContentType, e.Body);
        }
    }
}
