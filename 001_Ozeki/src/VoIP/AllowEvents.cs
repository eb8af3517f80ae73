/*
 * Models an Allow-Events header as one required event type plus any number of further ones. It
 * serializes them after the header name, joined by commas, and clones itself by cloning each type.
 */
using System.Collections.Generic;
using System.Text;

namespace Ozeki.VoIP {
	internal class AllowEvents : AbstractExtensionHeader {
		/// <summary>
		/// Represents the event to allow.
		/// </summary>
		public EventType EventType { get; private set; }
		/// <summary>
		/// Represents other events allowed.
		/// </summary>
		public IEnumerable<EventType> EventTypes { get; private set; }

		public AllowEvents(EventType firstEvent)
			: this(firstEvent, new EventType[] { }) {
		}

		public AllowEvents(EventType firstEvent, IEnumerable<EventType> eventTypes) : base("Allow-Events") {
			EventType = firstEvent;
			EventTypes = eventTypes;
		}

		public override string SIPStringPart() {
			StringBuilder s = new StringBuilder();
			// The first type gets no leading comma and each extra type adds one, so "presence" and
			// "dialog" print as "Allow-Events:presence,dialog", with no space after the colon.
			s.Append("Allow-Events:").Append(EventType.SIPStringPart());
			foreach (EventType et in EventTypes) {
				s.Append(',').Append(et.SIPStringPart());
			}
			return s.ToString();
		}

		public override Header Clone() {
			return new AllowEvents(EventType.SIPClone(), SIPClonableUtils.SIPCloneEnum(EventTypes));
		}
	}
}
