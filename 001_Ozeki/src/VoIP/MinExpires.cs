using System;
using Ozeki.Common;
using Ozeki.Media;


namespace Ozeki.VoIP {
	/// <summary>
	/// DeltaSeconds represents a relative time period between now and when we expire
	/// </summary>
	public sealed class MinExpires : Header, ISIPCloneable<MinExpires> {

		/// <summary>
		/// Get the delta expiration time in senconds. 
		/// </summary>
		public int DeltaSeconds { get; private set; }

	    /// <summary>
	    /// Initializes a MinExpires SIP header using the provided delta expiration time in seconds.
	    /// </summary>
	    public MinExpires(int d) {
			DeltaSeconds = d;
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.MinExpires; } }
	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			// No space follows the colon, so a value of 90 is written as "Min-Expires:90".
			return "Min-Expires:" + DeltaSeconds.ToString();
		}
		/// <summary>
		/// Creates a new independent MinExpires header object that is an exact
		/// copy of this one. 
		/// </summary>
		public MinExpires SIPClone() {
			// An int property is all this header holds, so the copy shares nothing with the
			// original.
			return new MinExpires(DeltaSeconds);
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this MinExpires header to another one for equality.
		/// Checks the DeltaSeconds fields.
		/// </summary>
		public override bool Equals(object obj) {
			MinExpires other = obj as MinExpires;
			if (other == null) { return false; }
			// Equality rests on DeltaSeconds alone; GetHashCode is not overridden here to match.
			if (!DeltaSeconds.Equals(other.DeltaSeconds)) { return false; }
			return true;

		}
	}
}
