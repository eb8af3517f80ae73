using System.Collections.Generic;
using System.Text;

namespace Ozeki.VoIP {
	/// <summary>
	/// Subscription-State: state *( SEMI subexp-params )
	/// Subscription-stats = activestate / "pending" / "terminated" / extension-state
	/// </summary>
	public class SubscriptionStateHeader : AbstractExtensionHeader {
		public SubscriptionStateHeader(string substateValue, IEnumerable<SubExParam> subExpParams)
			: base("Subscription-State") {
			SubstateValue = substateValue;
			SubExpParams = subExpParams;
		}

		/// <summary>
		/// Substate can be "active," "pending" and "terminated," or any "extension-substate
		/// </summary>
		public string SubstateValue { get; private set; }
		/// <summary>
		/// Includes zero or more semi parameters that are defined in RFC 3265.
		/// </summary>
		public IEnumerable<SubExParam> SubExpParams { get; private set; }

		public override string SIPStringPart() {
			StringBuilder s = new StringBuilder();
			s.Append("Subscription-State: ").Append(SubstateValue);
			// Each parameter gets its own leading ';', e.g. "active;expires=30".
			foreach(SubExParam item in SubExpParams) {
				s.Append(';');
				s.Append(item.SIPStringPart());
			}
			return s.ToString();
		}

		public override Header Clone() {
			return new SubscriptionStateHeader(SubstateValue, SIPClonableUtils.SIPCloneEnum(SubExpParams));
		}
	}
}
