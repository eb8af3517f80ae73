/*
 * Models SIP event parameters as message parts that can render themselves and make independent
 * copies: an "id" parameter, an event type written as a package plus dot-joined templates, and
 * subscription-expiry parameters. EventType keeps equality and hashing consistent with each other
 * by comparing templates in order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP {
	internal class EventIDParam : GenericParam, ISIPCloneable<EventIDParam> {
		public EventIDParam(string value)
			: base("id", value) {

		}

		/// <summary>
		/// The copy keeps the fixed "id" name and only carries the value over.
		/// </summary>
		public EventIDParam SIPClone() {
			return new EventIDParam(Value);
		}
	}

	/// <summary>
	/// Event: type.{eventtemplate}*
	/// </summary>
	public class EventType : ISIPMessagePart, ISIPCloneable<EventType> {
		/// <summary>
		/// Represents the event package name.
		/// </summary>
		public string EventPackage { get; private set; }
		/// <summary>
		/// Represents the event template.
		/// </summary>
		public IEnumerable<string> EventTemplate { get; private set; }

		public EventType(string eventPackage)
			: this(eventPackage, new string[] { }) {
		}

		public EventType(string eventPackage, IEnumerable<string> eventTemplate) {
			EventPackage = eventPackage;
			EventTemplate = eventTemplate;
		}

		/// <summary>
		/// The package comes first and each template is appended after a dot, so package "presence"
		/// with templates ["a", "b"] renders "presence.a.b".
		/// </summary>
		public string SIPStringPart() {
			System.Text.StringBuilder s = new System.Text.StringBuilder();
			s.Append(EventPackage);
			foreach (string tmpl in EventTemplate) {
				s.Append('.').Append(tmpl);
			}
			return s.ToString();
		}

		public EventType SIPClone() {
			// Copying into a new array means the clone does not share the caller's template
			// enumerable.
			string[] clonedtmpl = new string[EventTemplate.Count()];
			int i = 0;
			foreach (string tmpl in EventTemplate) {
				clonedtmpl[i++] = tmpl;
			}
			return new EventType(EventPackage, clonedtmpl);
		}

		public override int GetHashCode() {
			int hsh = EventPackage.GetHashCode();
			int i = 1;
			foreach (string item in EventTemplate) {
				// Adding the position counter makes order count, so ["a","b"] and ["b","a"] hash
				// differently, matching the ordered comparison in Equals.
				hsh ^= i++ + item.GetHashCode();
			}
			return hsh;
		}

		public override bool Equals(object obj) {
			if (obj == this)
				return true;

			EventType e = obj as EventType;
			if (e == null)
				return false;

			if (!EventPackage.Equals(e.EventPackage))
				return false;

			var f1 = EventTemplate.GetEnumerator();
			var f2 = e.EventTemplate.GetEnumerator();
			bool c1 = false, c2 = false;
			// The & does not short-circuit, so both enumerators advance on every pass and lists of
			// different length leave c1 and c2 different.
			while ((c1 = f1.MoveNext()) & (c2 = f2.MoveNext())) {
				// A null template on this side makes the instances unequal, except for the
				// reference check above.
				if (f1.Current == null)
					return false;
				if (!f1.Current.Equals(f2.Current))
					return false;
			}
			// True only when both sequences ran out on the same pass.
			return (c1 == c2);
		}
	}

	public class SubExParam : GenericParam, ISIPCloneable<SubExParam> {
		public SubExpParamType Type { get; private set; }

		private SubExParam(SubExpParamType type, string name, string value)
			: base(name, value) {
			Type = type;
		}

		/// <summary>
		/// Each enum value maps to its wire name; any other value throws ArgumentException.
		/// </summary>
		public static SubExParam Create(SubExpParamType type, string value) {
			switch (type) {
				case SubExpParamType.Expires:
					return new SubExParam(SubExpParamType.Expires, "expires", value);
				case SubExpParamType.Reason:
					return new SubExParam(SubExpParamType.Reason, "reason", value);
				case SubExpParamType.RetryAfter:
					return new SubExParam(SubExpParamType.RetryAfter, "retry-after", value);
				default:
					throw new System.ArgumentException("Unkonwn subexp-param");
			}
		}

		/// <summary>
		/// Going through Create rebuilds the name from Type.
		/// </summary>
		public SubExParam SIPClone() {
			return Create(Type, Value);
		}
	}
}
