using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP {
	/// <summary>
	/// Warning header class. 
	/// </summary>
	public sealed class Warning : Header, ISIPCloneable<Warning> {
		/// <summary>
		/// Gets the WarningValues.
		/// </summary>
		public System.Collections.Generic.IEnumerable<WarningValue> WarningValue { get; private set; }
	    /// <summary>
	    /// Initializes a Warning SIP header using the provided warning values.
	    /// </summary>
	    public Warning(System.Collections.Generic.IEnumerable<WarningValue> wv) {
			WarningValue = wv;
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.Warning; } }
	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			// Values are joined with ", " after "Warning: ".
			return "Warning: " + WarningValue.InnerSepPrintList(", ");
		}
		/// <summary>
		/// Creates a new independent Warning header object that is an exact
		/// copy of this one. 
		/// </summary>
		public Warning SIPClone() {
			// Each warning value is cloned for the copy.
			return new Warning(WarningValue.SIPCloneEnum());
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this Warning header to another one for equality.
		/// Checks the WarningValue field.
		/// </summary>
		public override bool Equals(object obj) {
			Warning other = obj as Warning;
			if (other == null) { return false; }
			// Order matters when the values are compared.
			if (!EnumUtils.StructuralEquality(WarningValue, other.WarningValue)) { return false; }
			return true;

		}
	}
}
