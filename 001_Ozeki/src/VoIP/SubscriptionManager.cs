using System;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Contains functionalities to manage subscriptions.<br />
    /// It is used by SubscribeUAC, SubscribeUAS and NotifyUAC.
    /// </summary>
    public class SubscriptionManager : ISubscriptionManager
    {
        private IDialogContainer _dialogContainer;
        private SubscriptionContainer _subscriptionContainer;
        private IIDFactory _idFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionManager" /> class.
        /// </summary>
        /// <param name="container">The object that can provide the dependencies of the class.</param>
        public SubscriptionManager(DependencyContainer container)
        {
            _dialogContainer = container.Resolve<IDialogContainer>();
            _subscriptionContainer = container.Resolve<SubscriptionContainer>();
            _idFactory = container.Resolve<IIDFactory>();
        }

        /// <summary>
        /// This event is raised when the refresh time (or smaller) of any subscription expires and a SUBSCRIBE or NOTIFY request is needed to
        /// refresh the subscription. It is handled by SubscribeUAC or NotifyUAC plugins.
        /// </summary>
        public event EventHandler<GenericEventArgs<Subscription>> RefreshTimerElapsed;

        /// <summary>
        /// This event is raised when the state of a subscription changes.
        /// </summary>
        public event EventHandler<GenericEventArgs<Subscription>> SubscriptionStateChanged;

        public event EventHandler<EventPackage> EventPackageSendIndication;

        /// <summary>
        /// Creates a subscription that is in 'Active' state.
        /// </summary>
        /// <param name="owner">The UA instance owner object.</param>
        /// <param name="account">SIP address of the subscriber.</param>
        /// <param name="contact">Contact address of the subscriber.</param>
        /// <param name="transportInfo">Transport info of the subscriber.</param>
        /// <param name="eventType">Event type that is described in RFC 3265.</param>
        /// <param name="side">Side of the subscription.</param>
        /// <param name="dialogID">Dialog id of the subscription.</param>
        /// <param name="expires">Duration of the subscription in seconds.</param>
        /// <param name="eventId">Event id of the subscription.</param>
        /// <param name="refresh">Will the subscription automatically refresh?</param>
        /// <returns>Returns a new Active subscription.</returns>
        public Subscription CreateActiveSubscription(IUserAgentInstance owner, SIPAddress account, SIPAddress contact, 
            TransportInfo transportInfo, string eventType, SIPDialogSide side, DialogID dialogID, int expires = 30, 
            int eventId = 0, bool refresh = true)
        {
            // An empty phone number is passed because notifier-side subscriptions have no target
            // number.
            var subscription = CreateNewSubscription(owner, account, contact, transportInfo, eventType, side, "",
                dialogID, expires, eventId, refresh);
            subscription.SetState(SubscriptionState.Active);
            _subscriptionContainer.AddSubscription(subscription);
            return subscription;
        }

        /// <summary>
        /// Creates a new subscription that is not ready to send SUBSCRIBE request.
        /// </summary>
        /// <param name="owner">The UA instance owner object.</param>
        /// <param name="account">SIP address of the subscriber.</param>
        /// <param name="contact">Contact address of the subscriber.</param>
        /// <param name="transportInfo">Transport info of the subscriber.</param>
        /// <param name="eventType">Event type that is described in RFC 3265.</param>
        /// <param name="side">Side of the subscription.</param>
        /// <param name="phoneNumber">Number used as the user part of the destination SIP address.</param>
        /// <param name="dialogID">Dialog id of the subscription.</param>
        /// <param name="expires">Duration of the subscription in seconds.</param>
        /// <param name="eventId">Event id of the subscription.</param>
        /// <param name="refresh">Will the subscription automatically refresh?</param>
        /// <returns>Returns a new subscription.</returns>
        public Subscription CreateNewSubscription(IUserAgentInstance owner, SIPAddress account, SIPAddress contact, 
            TransportInfo transportInfo, string eventType, SIPDialogSide side, string phoneNumber = "", 
            DialogID dialogID = null, int expires = 30, int eventId = 0, bool refresh = true)
        {
            int timerValue = expires;
            // An expires of zero would give a zero-length refresh timer, so 30 seconds is used
            // instead.
            if (timerValue == 0)
                timerValue = 30;
            string callID;
            // A known dialog supplies the Call-ID; a new Call-ID is generated only for
            // subscriptions that have no dialog yet.
            if (dialogID != null)
            {
                callID = dialogID.CallID;
            }
            else
            {
                callID = _idFactory.CreateCallID();
            }
            var subscription = new Subscription(owner, callID, dialogID, account, contact, transportInfo, eventType, 
                side, timerValue, eventId, refresh, phoneNumber);
            subscription.StateChanged += Subscription_StateChanged;
            subscription.RefreshTimerElapsed += Subscription_RefreshTimerElapsed;
            subscription.NotificationSendIndication += Subscription_NotificationSendIndication;
            return subscription;
        }

        /// <summary>
        /// Removes the subscription. If it was the last subscription that references the dialog,
        /// the dialog is removed too.
        /// </summary>
        /// <param name="subscription">Subscription to remove.</param>
        public void RemoveSubscription(Subscription subscription)
        {
            var dialogId = subscription.DialogID;
            subscription.RefreshTimerElapsed -= Subscription_RefreshTimerElapsed;
            subscription.StateChanged -= Subscription_StateChanged;
            _subscriptionContainer.RemoveSubscription(subscription);
            // The dialog ID is read before the subscription is disposed.
            subscription.Dispose();

            if (dialogId == null)
                return;

            ISIPDialog dialog = _dialogContainer.TryGetDialog(dialogId);
            if (dialog == null)
                return;

            // Only a dialog that a SUBSCRIBE created is ended, and only once no subscription
            // refers to it, so shared dialogs such as those of calls survive.
            if (dialog.RequestMessage.CSeq.Method.Token.ToUpper() == SIPMethod.SUBSCRIBE)
            {
                if (_subscriptionContainer.GetSubscriptionCount(dialogId) == 0)
                    dialog.Terminate(DialogTerminationReason.Normal);
                    
            }
        }

        private void OnRefreshTimerElapsed(Subscription subscription)
        {
            var handler = RefreshTimerElapsed;
            if (handler != null)
            {
                handler(this, new GenericEventArgs<Subscription>(subscription));
            }
        }

        private void OnSubscriptionStateChanged(Subscription subscription)
        {
            var handler = SubscriptionStateChanged;
            if (handler != null)
            {
                handler(this, new GenericEventArgs<Subscription>(subscription));
            }
        }

        private void Subscription_RefreshTimerElapsed(object sender, EventArgs e)
        {
            var subscription = sender as Subscription;
            if (subscription == null)
                return;
            OnRefreshTimerElapsed(subscription);
        }

        private void Subscription_NotificationSendIndication(object sender, EventPackage e)
        {
            Subscription subscription = sender as Subscription;
            if (subscription == null)
                return;

            var handler = EventPackageSendIndication;
            if (handler != null)
            {
                // The subscription, not the manager, is passed as sender; NotifyUAC relies on this
                // to find the subscription.
                handler(subscription, e);
            }
        }

        private void Subscription_StateChanged(object sender, SubscriptionStateChangeEventArgs e)
        {
            var subscription = sender as Subscription;
            if (subscription == null)
                return;

            // Listeners hear of the termination before the subscription is removed, so they can
            // still read its dialog ID.
            OnSubscriptionStateChanged(subscription);
            if (e.EventState.IsTerminated())
            {
                //When subscription changes to Terminated state, it is removed
                RemoveSubscription(subscription);
            }
        }
    }
    
}
