using System.Linq;

namespace Ozeki.VoIP {
	/// <summary>
	/// Simple helper class for getting the EventID from <see cref="EventHeader"/> of a <see cref="SIPMessage"/>.
	/// </summary>
	public static class EventIDEx {
		public static int GetEventID(this SIPMessage msg) {
			// Returned when the header or a numeric "id" is absent. A non-numeric id is treated as
			// absent.
			int eventID = Subscription.DefaultEventID;
			EventHeader evt = msg.GetAbstractExtensionHeader("Event") as EventHeader;
			if (evt != null && evt.EventParam != null) {
				GenericParam p = evt.EventParam.FirstOrDefault(item => item.Name == "id");
				int value;
				if (p != null && int.TryParse(p.Value, out value)) {
					eventID = value;
				}
			}

			return eventID;
		}

		/// <summary>
		/// Gets the event's type from current <see cref="SIPMessage"/>.
		/// </summary>
		public static string GetEventType(this SIPMessage msg) {
			EventHeader evt = msg.GetAbstractExtensionHeader("Event") as EventHeader;

			if (evt == null)
				return null;
			if (evt.EventType == null || evt.EventType.EventPackage == null)
				return null;
			// Lower-cased so lookups such as NotifierContainer match case-insensitively.
			return evt.EventType.EventPackage.ToLower();
		}
	}
}
