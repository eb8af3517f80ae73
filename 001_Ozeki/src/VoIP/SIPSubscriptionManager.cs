/*
 * Public registry of event subscriptions for a SIP client. Create builds a subscription through
 * ISubscribeManager, wraps it with the owning client, and stores the wrapper under its lowercased
 * event type. Subscribe and Unsubscribe unwrap it and forward to the manager. When a subscription
 * reports a terminated state, it is removed from the registry and no longer listened to.
 */
using System;
using System.Collections.Concurrent;

namespace Ozeki.VoIP
{
    public class SIPSubscriptionManager : ISIPSubscriptionManager
    {
        ISubscribeManager _manager;
        ISIPClient _owner;

        /// <summary>
        /// Holds one subscription per event type. Keys are lowercased event names, so "Dialog" and
        /// "dialog" share an entry.
        /// </summary>
        ConcurrentDictionary<string, ISIPSubscription> _subscriptions;

        public SIPSubscriptionManager(ISubscribeManager manager, ISIPClient owner)
        {
            this._manager = manager;
            this._owner = owner;

            _subscriptions = new ConcurrentDictionary<string, ISIPSubscription>();
        }

        public ISIPSubscription Create(string eventType, string phoneNumber = "")
        {
            var sub = new SubscriptionWrapper(_manager.Create(eventType, phoneNumber), _owner);
            sub.StateChanged += Subscription_StateChanged;

            string key = eventType.ToLower();
            // If the key already exists, TryAdd leaves the stored subscription in place. The new
            // wrapper is still returned and wired to StateChanged, but Get will not find it.
            _subscriptions.TryAdd(key, (ISIPSubscription)sub);

            return sub;
        }

        public ISIPSubscription Create(SIPEventType eventType, string phoneNumber = "")
        {
            string typeStr = eventType.AsString();
            return this.Create(typeStr, phoneNumber);
        }

        /// <summary>
        /// Subscribes to the event that is represented by the subscription. 
        /// Returns true if a subscription wrapper object is provided, otherwise false.
        /// </summary>
        public bool Subscribe(ISIPSubscription subscription)
        {
            // Only wrappers made by Create are accepted, because the inner Subscription is what
            // the manager needs.
            var subWrapper = subscription as SubscriptionWrapper;
            if (subWrapper == null)
                return false;

            _manager.Subscribe(subWrapper.Subscription); 
            return true;
        }

        public bool Unsubscribe(ISIPSubscription subscription)
        {
            var subWrapper = subscription as SubscriptionWrapper;
            if (subWrapper == null)
                return false;

            _manager.Unsubscribe(subWrapper.Subscription);
            return true;
        }

        public ISIPSubscription Get(SIPEventType eventType)
        {
            string typeStr = eventType.AsString();
            return Get(typeStr);
        }

        public ISIPSubscription Get(string eventType)
        {
            string key = eventType.ToLower();
            ISIPSubscription sub;
            _subscriptions.TryGetValue(key, out sub);
            return sub;
        }

        void Subscription_StateChanged(object sender, SubscriptionStateChangeEventArgs e)
        {
            ISIPSubscription sub = sender as ISIPSubscription; 
            if (sub == null) return;

            // Removing the terminated subscription lets a later Create for the same event type be
            // stored again.
            if (e.EventState.IsTerminated()) //subscription is terminated
            {
                sub.StateChanged -= Subscription_StateChanged;
                _subscriptions.TryRemove(sub.EventType, out sub);
            }
        }
    }
}
