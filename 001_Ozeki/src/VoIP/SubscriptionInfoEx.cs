/*
 * Builds a SubscriptionInfo from a live subscription. Its ID comes from the dialog's call ID and
 * both tags, and it takes the subscription's current fields, so later state or expiry changes are
 * not reflected.
 */
namespace Ozeki.VoIP {
	/// <summary>
	/// Simple helper methods for the <see cref="Subscription"/>.
	/// </summary>
	public static class SubscriptionInfoEx {
		public static SubscriptionInfo AsSubscriptionInfo(this Subscription subscription) {
			return new SubscriptionInfo(new SubscriptionInfoID(subscription.DialogID.CallID, subscription.DialogID.LocalTag, subscription.DialogID.RemoteTag)) {
				Account = subscription.Account,
				ContactAddress = subscription.ContactAddress,
				EventID = subscription.EventID,
				EventType = subscription.EventType,
				Expires = subscription.Expires,
				State = subscription.State,
				TerminationReason = subscription.TerminationReason
			};
		}
	}
}
