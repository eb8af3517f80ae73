using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP {
	/// <summary>
	/// Event: type.{eventtemplate}*
	/// </summary>
	public sealed class EventHeader : AbstractExtensionHeader {
		/// <summary>
		/// Represents the event category.
		/// </summary>
		public EventType EventType { get; private set; }
		/// <summary>
		/// Represents the identificator param of the event category.
		/// </summary>
		public IEnumerable<GenericParam> EventParam { get; private set; }

		public EventHeader(EventType eventType)
			: this(eventType, new EventIDParam[] { }) {
		}

		public EventHeader(EventType eventType, IEnumerable<GenericParam> eventParam) : base("Event") {
			EventType = eventType;
			EventParam = eventParam;
		}

		public override string SIPStringPart() {
			// Parameters are appended with a leading ';' before each one, e.g. "Event:
			// presence;id=5".
			return "Event: " + EventType.SIPStringPart() + Util.FirstSepPrintList(EventParam.Cast<ISIPMessagePart>(), ';');
		}

		public override Header Clone() {
			return new EventHeader(EventType.SIPClone(), SIPClonableUtils.SIPCloneEnum(EventParam));
		}
	}
}
