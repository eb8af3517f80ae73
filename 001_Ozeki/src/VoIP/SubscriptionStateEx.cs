/*
 * Classifies subscription states for the refresh logic and converts them to their SIP text.
 */
using System;

namespace Ozeki.VoIP {
	public static class SubscriptionStateEx {
		public static bool IsActive(this SubscriptionState state) {
			// Neutral and Pending count as active alongside Active, so Subscription.SetState
			// starts the refresh timer, when refreshing is on, in any of them.
			return state == SubscriptionState.Neutral
				|| state == SubscriptionState.Pending
				|| state == SubscriptionState.Active;
		}

		public static bool IsTerminated(this SubscriptionState state) {
			return state == SubscriptionState.Terminated
				   || state == SubscriptionState.Expired
				   || state == SubscriptionState.BadEvent;
		}

		/// <summary>
		/// Represents the <see cref="SubscriptionState"/> in SIP String format.
		/// </summary>
		public static string AsString(this SubscriptionState state) {
			// States without a case, such as Neutral, Expired or BadEvent, yield an empty string.
			string result = "";
			switch (state) {
				case SubscriptionState.Active:
					result = "active";
					break;
				case SubscriptionState.Initialized:
					result = "init";
					break;
				case SubscriptionState.Pending:
					result = "pending";
					break;
				case SubscriptionState.Terminated:
					result = "terminated";
					break;
			}
			return result;
		}
	}
}
