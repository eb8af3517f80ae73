using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP {
	/// <summary>
	/// ProxyAuthorization Header class. 
	/// </summary>
	public sealed class ProxyAuthorization : Header, ISIPCloneable<ProxyAuthorization> {

		/// <summary>
		/// Gets the Credentials.
		/// </summary>
		public Credentials Credentials { get; private set; }

	    /// <summary>
	    /// Initializes a ProxyAuthorization SIP header using the provided credentials.
	    /// </summary>
	    public ProxyAuthorization(Credentials c) {
			Credentials = c;
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.ProxyAuthorization; } }
	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			// The credentials write their own text; no space is added after the colon.
			return "Proxy-Authorization:" + Credentials.SIPStringPart();
		}
		/// <summary>
		/// Creates a new independent ProxyAuthorization header object that is an exact
		/// copy of this one. 
		/// </summary>
		public ProxyAuthorization SIPClone() {
			// The credentials are cloned as well, so both headers own separate credential objects.
			return new ProxyAuthorization(Credentials.SIPClone());
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this ProxyAuthorization header to another one for equality.
		/// Checks the Credentials fields.
		/// </summary>
		public override bool Equals(object obj) {
			ProxyAuthorization other = obj as ProxyAuthorization;
			if (other == null) { return false; }
			// Throws when Credentials is null; otherwise equality follows Credentials.Equals.
			if (!Credentials.Equals(other.Credentials)) { return false; }
			return true;

		}
	}
}
