using Ozeki.Common;
using Ozeki.Media;
using System;

namespace Ozeki.VoIP {
	/// <summary>
	/// Subject header class. 
	/// </summary>
	public sealed class Subject : Header, ISIPCloneable<Subject> {

		/// <summary>
		/// Gets the subject value.
		/// </summary>
		public string Value { get; private set; }

	    /// <summary>
	    /// Initializes a Subject SIP header using the provided subject value.
	    /// </summary>
	    public Subject(string v) {
			Value = v;
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.Subject; } }
	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			// No space follows the colon, and a null Value is written as nothing after "Subject:".
			return "Subject:" + Value;
		}
		/// <summary>
		/// Creates a new independent Subject header object that is an exact
		/// copy of this one. 
		/// </summary>
		public Subject SIPClone() {
			// Strings are immutable, so sharing Value keeps the copy independent.
			return new Subject(Value);
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this Subject header to another one for equality.
		/// Checks the Value field.
		/// </summary>
		public override bool Equals(object obj) {
			Subject other = obj as Subject;
			if (other == null) { return false; }
			// Throws when this Value is null; the comparison is case-sensitive.
			if (!Value.Equals(other.Value)) { return false; }
			return true;

		}
	}
}
