/*
 * Tracks subscriptions in two stages. While a SUBSCRIBE awaits its 2xx, the subscription sits in a
 * pending list with its pending dialog ID and transaction ID. Once it has a DialogID it goes into
 * a concurrent dictionary keyed by a SubscriptionID built from dialog, event ID and event type.
 * Pending lookups and removals scan the list and act on the first match.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.VoIP {
	public class SubscriptionContainer {
		//apparently the DialogID is not unique enough so we need to build a unique key with all four parameters
		private ConcurrentDictionary<SubscriptionID, Subscription> _activeSubscriptions;

		//Pending subscriptionsmear because we wait for their 2xx responses so they can't have DialogIDs, only the pendingDialogIDs
		private ConcurrentList<OzTuple<PendingDialogID, TransactionID, Subscription>> _pendingSubscriptions;

		public SubscriptionContainer() {
			_activeSubscriptions = new ConcurrentDictionary<SubscriptionID, Subscription>();
			_pendingSubscriptions = new ConcurrentList<OzTuple<PendingDialogID, TransactionID, Subscription>>();
		}

		/// <summary>
		/// Always returns true; duplicates are not checked, so GetInitial returns the earliest
		/// matching entry.
		/// </summary>
		public bool AddInitial(PendingDialogID pDialogID, TransactionID transactionID, Subscription subscription) {
			OzTuple<PendingDialogID, TransactionID, Subscription> data = new OzTuple<PendingDialogID, TransactionID, Subscription>(pDialogID, transactionID, subscription);
			_pendingSubscriptions.Add(data);
			return true;
		}

		public Subscription GetInitial(PendingDialogID pDialogID) {
			foreach (OzTuple<PendingDialogID, TransactionID, Subscription> item in _pendingSubscriptions) {
				PendingDialogID pd = item.Item1;
				Subscription subs = item.Item3;

				if (pd.Equals(pDialogID))
					return subs;
			}

			return null;
		}

		public bool RemoveInitial(TransactionID transactionID) {
			foreach (var item in _pendingSubscriptions) {
				if (item.Item2.Equals(transactionID)) {
					// Only the first entry with this transaction ID is removed; later duplicates
					// stay.
					return _pendingSubscriptions.TryRemove(item);
				}
			}
			return false;
		}

		public bool RemoveInitial(PendingDialogID pDialogID) {
			foreach (var item in _pendingSubscriptions) {
				if (item.Item1.Equals(pDialogID)) {
					return _pendingSubscriptions.TryRemove(item);
				}
			}

			return false;
		}

		public bool AddSubscription(Subscription subscription) {
			// A subscription without a DialogID cannot form a key, so it is refused.
			if (subscription.DialogID == null)
				return false;

			SubscriptionID idForKey = GetSubscriptionID(subscription);
			// Fails when an equal key exists. Because SubscriptionID treats event ID 0 as matching
			// any ID, a subscription with ID 0 collides with any entry for the same dialog and
			// type.
			return _activeSubscriptions.TryAdd(idForKey, subscription);
		}

		public bool RemoveSubscription(Subscription subscription) {
			if (subscription.DialogID == null)
				return false;

			SubscriptionID idForKey = GetSubscriptionID(subscription);
			Subscription removed;
			return _activeSubscriptions.TryRemove(idForKey, out removed);
		}

		internal int GetSubscriptionCount(DialogID dialogID) {
			if (dialogID == null)
				return 0;

			// Counts entries on this dialog regardless of event type or event ID.
			return _activeSubscriptions.Count(kvp => kvp.Key.DialogID.Equals(dialogID));
		}

		internal Subscription GetSubscription(SubscriptionID subscriptionID) {
			Subscription subs;
			_activeSubscriptions.TryGetValue(subscriptionID, out subs);
			return subs;
		}

		private SubscriptionID GetSubscriptionID(Subscription subscription) {
			return new SubscriptionID(subscription.DialogID, subscription.EventID, subscription.EventType);
		}
	}
}
