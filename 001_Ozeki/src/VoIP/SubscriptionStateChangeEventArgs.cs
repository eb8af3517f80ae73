using System;

namespace Ozeki.VoIP {
	public class SubscriptionStateChangeEventArgs : EventArgs {
		/// <summary>
		/// Carries the state and reason captured at the moment the event is raised.
		/// </summary>
		public SubscriptionStateChangeEventArgs(SubscriptionState eventState, TerminationReason? terminationReason = null) {
			EventState = eventState;
			TerminationReason = terminationReason;
		}
		/// <summary>
		/// Contains the new event state.
		/// </summary>
		public SubscriptionState EventState { get; private set; }
		/// <summary>
		/// Contains the termination reason (if any).
		/// </summary>
		public TerminationReason? TerminationReason { get; private set; }
	}
}
