using System;
using Ozeki.Common;
using Ozeki.Media;


namespace Ozeki.VoIP {
	/// <summary>
	/// UserAgent header class. 
	/// </summary>
	public sealed class UserAgentHeader : Header, ISIPCloneable<UserAgentHeader> {

		/// <summary>
		/// Gets the UserAgentHeader value.
		/// </summary>
		public string Value { get; private set; }

	    /// <summary>
	    /// Initializes a UserAgentHeader SIP header using the provided user agent value.
	    /// </summary>
	    public UserAgentHeader(string userAgent) {
			Value = userAgent;
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.UserAgent; } }
	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			// A space follows the colon, unlike Server and Subject.
			return "User-Agent: " + Value;
		}
		/// <summary>
		/// Creates a new independent UserAgentHeader header object that is an exact
		/// copy of this one. 
		/// </summary>
		public UserAgentHeader SIPClone() {
			// Strings are immutable, so sharing Value keeps the copy independent.
			return new UserAgentHeader(Value);
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this UserAgentHeader header to another one for equality.
		/// Checks the Value field.
		/// </summary>
		public override bool Equals(object obj) {
			UserAgentHeader other = obj as UserAgentHeader;
			if (other == null) { return false; }
			// Throws when this Value is null; the comparison is case-sensitive.
			if (!Value.Equals(other.Value)) { return false; }
			return true;

		}
	}
}
