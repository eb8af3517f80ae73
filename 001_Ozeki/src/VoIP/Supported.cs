using System.Linq;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP {
	/// <summary>
	/// Supported header class. 
	/// </summary>
	public sealed class Supported : Header, ISIPCloneable<Supported> {

		/// <summary>
		/// Gets the option tags that are supported.
		/// </summary>
		public System.Collections.Generic.IEnumerable<string> OptionTag { get; private set; }
	    /// <summary>
	    /// Initializes a Supported SIP header using the provided option tag.
	    /// </summary>
	    public Supported(System.Collections.Generic.IEnumerable<string> ot) {
			OptionTag = ot;
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.Supported; } }
	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			// The tags are joined with ", " after "Supported: ".
			return "Supported: " + OptionTag.Cast<object>().InnerSepPrintObjectList(", ");
		}
		/// <summary>
		/// Creates a new independent Supported header object that is an exact
		/// copy of this one. 
		/// </summary>
		public Supported SIPClone() {
			// Count() and the loop each enumerate OptionTag, so a lazy source is read twice.
			string[] clonedopTags = new string[OptionTag.Count()]; int i;
			i = 0; foreach (var ot in OptionTag) { clonedopTags[i++] = ot; }
			// Only a new array is made; the strings themselves are shared.
			return new Supported(clonedopTags);
		}

		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this Supported header to another one for equality.
		/// Checks the OptionTag field.
		/// </summary>
		public override bool Equals(object obj) {
			Supported other = obj as Supported;
			if (other == null) { return false; }
			// Order matters when the tags are compared.
			if (!EnumUtils.StructuralEquality(OptionTag, other.OptionTag)) { return false; }
			return true;

		}
	}
}
