using System;
using Ozeki.Common;
using Ozeki.Media;


namespace Ozeki.VoIP {
	/// <summary>
	/// Organization header class. 
	/// </summary>
	internal sealed class Organization : Header, ISIPCloneable<Organization> {

		/// <summary>
		/// Gets the value of the organization.
		/// </summary>
		public string Value { get; private set; }

	    /// <summary>
	    /// Initializes an Organization SIP header using the provided organization value.
	    /// </summary>
	    public Organization(string v) {
			Value = v;
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.Organization; } }
	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			// No space follows the colon, and a null Value is written as nothing after
			// "Organization:".
			return "Organization:" + Value;
		}
		/// <summary>
		/// Creates a new independent Organization header object that is an exact
		/// copy of this one. 
		/// </summary>
		public Organization SIPClone() {
			// Strings are immutable, so sharing Value keeps the copy independent.
			return new Organization(Value);
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this Organization header to another one for equality.
		/// Checks the Value field by case-sensitive string comparison.
		/// </summary>
		public override bool Equals(object obj) {
			Organization other = obj as Organization;
			if (other == null) { return false; }
			// Throws when this Value is null; the comparison is ordinal and case-sensitive.
			if (!Value.Equals(other.Value)) { return false; }
			return true;

		}
	}
}
