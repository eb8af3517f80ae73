using System;
using Ozeki.Common;
using Ozeki.Media;


namespace Ozeki.VoIP {
	/// <summary>
	/// ProxyAuthenticate header class. 
	/// </summary>
	public sealed class ProxyAuthenticate : Header, ISIPCloneable<ProxyAuthenticate> {
		/// <summary>
		/// Gets the Challenge.
		/// </summary>
		public Challenge Challenge { get; private set; }
	    /// <summary>
	    /// Initializes a ProxyAuthenticate SIP header using the provided challange.
	    /// </summary>
	    public ProxyAuthenticate(Challenge challange) {
			Challenge = challange;
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.ProxyAuthenticate; } }
	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			// The challenge writes its own text; no space is added after the colon.
			return "Proxy-Authenticate:" + Challenge.SIPStringPart();
		}
		/// <summary>
		/// Creates a new independent ProxyAuthenticate header object that is an exact
		/// copy of this one. 
		/// </summary>
		public ProxyAuthenticate SIPClone() {
			// The challenge is cloned too, so changing the copy cannot reach the original's
			// challenge.
			return new ProxyAuthenticate(Challenge.SIPClone());
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this ProxyAuthenticate header to another one for equality.
		/// Checks the Challenge field.
		/// </summary>
		public override bool Equals(object obj) {
			ProxyAuthenticate other = obj as ProxyAuthenticate;
			if (other == null) { return false; }
			// Throws when Challenge is null; otherwise equality follows Challenge.Equals.
			if (!Challenge.Equals(other.Challenge)) { return false; }
			return true;

		}
	}
}
