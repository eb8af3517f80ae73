/*
 * Converts a termination reason to the lowercase token used in Subscription-State reason
 * parameters; a value without a case yields an empty string.
 */
namespace Ozeki.VoIP {
	public static class TerminationReasonEx {
		/// <summary>
		/// Represents the <see cref="TerminationReason"/> in SIP string format.
		/// </summary>
		public static string AsString(this TerminationReason reason) {
			string result = string.Empty;
			switch (reason) {
				case TerminationReason.Deactivated:
					result = "deactivated";
					break;
				case TerminationReason.Probation:
					result = "probation";
					break;
				case TerminationReason.Rejected:
					result = "rejected";
					break;
				case TerminationReason.Timeout:
					result = "timeout";
					break;
				// GiveUp is written without a separator as "giveup".
				case TerminationReason.GiveUp:
					result = "giveup";
					break;
				case TerminationReason.NoResource:
					result = "noresource";
					break;
			}
			return result;
		}
	}
}
