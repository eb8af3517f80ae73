using System;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;


namespace Ozeki.VoIP {
	/// <summary>
	/// ProxyRequire header class. 
	/// </summary>
	internal sealed class ProxyRequire : Header, ISIPCloneable<ProxyRequire> {

		/// <summary>
		/// Gets the Value of the ProxyRequire Header field.
		/// </summary>
		public System.Collections.Generic.IEnumerable<string> OptionTag { get; private set; }
	    /// <summary>
	    /// Initializes a ProxyRequire SIP header using the provided option tags.
	    /// </summary>
	    public ProxyRequire(System.Collections.Generic.IEnumerable<string> ot) {
			OptionTag = ot;
		}		
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.ProxyRequire; } }
	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			// The tags are joined with ", " after "Proxy-Require: "; an empty list leaves only the
			// prefix.
			return "Proxy-Require: " + OptionTag.Cast<object>().InnerSepPrintObjectList(", ");
		}
		/// <summary>
		/// Creates a new independent ProxyRequire header object that is an exact
		/// copy of this one. 
		/// </summary>
		public ProxyRequire SIPClone() {
			// Count() walks the sequence once and the loop walks it again, so a lazy sequence is
			// enumerated twice and must yield the same items both times.
			string[] clones = new string[OptionTag.Count()]; int i;
			// Only the array is new; the strings are shared, which is fine because strings are
			// immutable.
			i = 0; foreach (var op in OptionTag) { clones[i++] = op; }
			return new ProxyRequire(clones);
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this ProxyRequire header to another one for equality.
		/// Checks the OptionTag field.
		/// </summary>
		public override bool Equals(object obj) {
			ProxyRequire other = obj as ProxyRequire;
			if (other == null) { return false; }
			// Order matters: the same tags in another order compare unequal.
			if (!EnumUtils.StructuralEquality(OptionTag, other.OptionTag)) { return false; }
			return true;

		}
	}
}
