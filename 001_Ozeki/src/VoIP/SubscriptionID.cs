/*
 * Keys active subscriptions by dialog, event type and event ID. An event ID equal to the default 0
 * on either side matches any ID, so the hash leaves the ID out to keep such equal keys in one
 * bucket.
 */
namespace Ozeki.VoIP {
	public class SubscriptionID {
		public DialogID DialogID { get; private set; }
		public string EventType { get; private set; }
		public int EventID { get; private set; }

		public SubscriptionID(DialogID dialogID, int eventID, string eventType) {
			DialogID = dialogID;
			EventID = eventID;
			EventType = eventType;
		}

		public override bool Equals(object obj) {
			SubscriptionID other = obj as SubscriptionID;
			if (other == null)
				return false;
			if (!other.DialogID.Equals(DialogID))
				return false;
			if (!other.EventType.Equals(EventType))
				return false;
			if (other.EventID != Subscription.DefaultEventID && EventID != Subscription.DefaultEventID && other.EventID != EventID)
				return false;
			return true;
		}

		public override int GetHashCode() {
			return DialogID.GetHashCode() + EventType.GetHashCode();
		}
	}
}
