using System;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;


namespace Ozeki.VoIP {

	/// <summary>
	/// Require header class. 
	/// </summary>
	internal sealed class Require : Header, ISIPCloneable<Require> {

		/// <summary>
		/// Gets the Require OptionTags.
		/// </summary>
		public System.Collections.Generic.IEnumerable<string> OptionTag { get; private set; }

	    /// <summary>
	    /// Initializes a Require SIP header using the provided option tags.
	    /// </summary>
	    public Require(System.Collections.Generic.IEnumerable<string> ot) {
			OptionTag = ot;
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.Require; } }
	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			return "Require: " + OptionTag.Cast<object>().InnerSepPrintObjectList(", ");
		}
		/// <summary>
		/// Creates a new independent Require header object that is an exact
		/// copy of this one. 
		/// </summary>
		public Require SIPClone() {
			string[] clonedopTags = new string[OptionTag.Count()]; int i;
			i = 0; foreach (var ot in OptionTag) { clonedopTags[i++] = ot; }
			return new Require(clonedopTags);
		}

		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this Require header to another one for equality.
		/// Checks the OptionTag field.
		/// </summary>
		public override bool Equals(object obj) {
			Require other = obj as Require;
			if (other == null) { return false; }
			if (!EnumUtils.StructuralEquality(OptionTag, other.OptionTag)) { return false; }
			return true;

		}
	}
}
