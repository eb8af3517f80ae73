/*
 * Adapts a Subscription to ISIPSubscription for an owning client. The properties read through to
 * the wrapped subscription, and its NotificationReceived and StateChanged events are re-raised
 * with this wrapper as the sender; notifications are first converted to SIPEventNotificationArgs.
 * The handlers are attached as lambdas in the constructor and are never removed, so the
 * subscription keeps referencing this wrapper for as long as it lives.
 */
using System;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class SubscriptionWrapper : ISIPSubscription
    {
        public Subscription Subscription { get; private set; }

        public SubscriptionWrapper(Subscription subscription, ISIPClient owner)
        {
            Owner = owner;
            Subscription = subscription;
            subscription.NotificationReceived +=
                (object sender, EventPackage e) =>
                {
                    // Each event package is converted before re-raising, even when no handler is
                    // attached to NotificationReceived.
                    SIPEventNotificationArgs eventNotificationArgs = e.ToSIPEventNotificationArgs();
                    OnNotificationReceived(eventNotificationArgs);
                };
            subscription.StateChanged +=
                (object sender, SubscriptionStateChangeEventArgs e) => OnStateChanged(e);
        }

        public string ID
        {
            get { return Subscription.ID; }
        }

        public SIPAddress Account
        {
            get { return Subscription.Account; }
        }

        public SIPAddress ContactAddress
        {
            get { return Subscription.ContactAddress; }
        }

        public TransportInfo TransportInfo
        {
            get { return Subscription.TransportInfo; }
        }

        public string EventType
        {
            get { return Subscription.EventType; }
        }

        public DialogID DialogID
        {
            get { return Subscription.DialogID; }
            // DialogID is the only writable property, and it writes straight into the wrapped
            // subscription.
            set { Subscription.DialogID = value; }
        }

        public string PhoneNumber
        {
            get { return Subscription.PhoneNumber; }
        }

        public int Expires
        {
            get { return Subscription.Expires; }
        }

        public ISIPClient Owner { get; private set; }

        public SubscriptionState State
        {
            get { return Subscription.State; }
        }
        
        public event EventHandler<SubscriptionStateChangeEventArgs> StateChanged;
        public event EventHandler<SIPEventNotificationArgs> NotificationReceived;

        private void OnNotificationReceived(SIPEventNotificationArgs e)
        {
            // The delegate is copied locally so that a handler unsubscribing concurrently cannot
            // cause a null invocation.
            EventHandler<SIPEventNotificationArgs> handler = NotificationReceived;
            if (handler != null) handler(this, e);
        }

        private void OnStateChanged(SubscriptionStateChangeEventArgs e)
        {
            EventHandler<SubscriptionStateChangeEventArgs> handler = StateChanged;
            if (handler != null) handler(this, e);
        }

        public void SetExpires(int interval)
        {
            // The interval is handed to the wrapped subscription, and the Expires property reads
            // back whatever value the subscription then holds.
            Subscription.SetExpires(interval);
        }
    }

}
