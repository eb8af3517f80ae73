using System;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;


namespace Ozeki.VoIP {
	/// <summary>
	/// Unsupported header class. 
	/// </summary>
	internal sealed class Unsupported : Header, ISIPCloneable<Unsupported> {

		/// <summary>
		/// Gets the Unsupported option tags.
		/// </summary>
		public System.Collections.Generic.IEnumerable<string> OptionTag { get; private set; }

		/// <summary>
		/// Initializes a Unsupported SIP header using the provided option tags.
		/// </summary>
		public Unsupported(System.Collections.Generic.IEnumerable<string> ot) {
			OptionTag = ot;
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.Unsupported; } }
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override string SIPStringPart() {
			// The tags are joined with ", " after "Unsupported: ".
			return "Unsupported: " + OptionTag.Cast<object>().InnerSepPrintObjectList(", ");
		}
		/// <summary>
		/// Creates a new independent Unsupported header object that is an exact
		/// copy of this one. 
		/// </summary>
		public Unsupported SIPClone() {
			// OptionTag is enumerated twice, once by Count() and once by the loop.
			string[] clonedopTags = new string[OptionTag.Count()]; int i;
			i = 0; foreach (var ot in OptionTag) { clonedopTags[i++] = ot; }
			// Only the array is new; the strings are shared and immutable.
			return new Unsupported(clonedopTags);
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this Unsupported header to another one for equality.
		/// Checks the OptionTag field.
		/// </summary>
		public override bool Equals(object obj) {
			Unsupported other = obj as Unsupported;
			if (other == null) { return false; }
			// Order matters when the tags are compared.
			if (!EnumUtils.StructuralEquality(OptionTag, other.OptionTag)) { return false; }
			return true;

		}
	}
}
