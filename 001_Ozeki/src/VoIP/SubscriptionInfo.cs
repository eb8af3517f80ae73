/*
 * Carries a snapshot of a subscription's details as event args. Its identity is the dialog-based
 * ID plus event ID and event type; state, expiry, account and contact do not affect equality.
 */
using System;

namespace Ozeki.VoIP {
	/// <summary>
	/// Holds the details of a <see cref="Subscription"/>.
	/// </summary>
	public class SubscriptionInfo : EventArgs, IEquatable<SubscriptionInfo> {
		internal SubscriptionInfoID SubscriptionID { get; private set; }

		public SIPAddress Account { get; internal set; }
		public SIPAddress ContactAddress { get; set; }
		public int EventID { get; internal set; }
		public string EventType { get; internal set; }
		public SubscriptionState State { get; internal set; }
		public TerminationReason? TerminationReason { get; internal set; }
		public int Expires { get; internal set; }

		public SubscriptionInfo(SubscriptionInfoID subscriptionID) {
			SubscriptionID = subscriptionID;
		}

		public override bool Equals(object obj) {
			SubscriptionInfo other = obj as SubscriptionInfo;
			if (other == null)
				return false;
			return Equals(other);
		}

		public override int GetHashCode() {
			// Sums the hashes of exactly the three fields Equals compares, so equal infos hash
			// alike.
			return SubscriptionID.GetHashCode() + EventID.GetHashCode() + EventType.GetHashCode();
		}

		public bool Equals(SubscriptionInfo other) {
			if (!other.SubscriptionID.Equals(SubscriptionID))
				return false;
			if (other.EventID != EventID)
				return false;
			// Event types compare with ==, which for strings compares by value and treats two
			// nulls as equal.
			if (other.EventType != EventType)
				return false;
			return true;
		}
	}
}
