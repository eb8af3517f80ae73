using System;
using Ozeki.Common;
using Ozeki.Media;


namespace Ozeki.VoIP {
	/// <summary>
	/// WWWAuthenticate header class. 
	/// </summary>
	public sealed class WWWAuthenticate : Header, ISIPCloneable<WWWAuthenticate> {

		/// <summary>
		/// Gets the Challenge.
		/// </summary>
		public Challenge Challenge { get; private set; }

	    /// <summary>
	    /// Initializes a WWWAuthenticate SIP header using the provided challenge.
	    /// </summary>
	    public WWWAuthenticate(Challenge c) {
			Challenge = c;
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.WWWAuthenticate; } }
	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			// No space follows the colon, the same as Proxy-Authenticate.
			return "WWW-Authenticate:" + Challenge.SIPStringPart();
		}
		/// <summary>
		/// Creates a new independent WWWAuthenticate header object that is an exact
		/// copy of this one. 
		/// </summary>
		public WWWAuthenticate SIPClone() {
			// The challenge is cloned, so the two headers never share it.
			return new WWWAuthenticate(Challenge.SIPClone());
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this WWWAuthenticate header to another one for equality.
		/// Checks the Challenge field.
		/// </summary>
		public override bool Equals(object obj) {
			WWWAuthenticate other = obj as WWWAuthenticate;
			if (other == null) { return false; }
			// Throws when Challenge is null.
			if (!Challenge.Equals(other.Challenge)) { return false; }
			return true;

		}
	}
}
