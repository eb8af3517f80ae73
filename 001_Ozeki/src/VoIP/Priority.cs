using System;
using Ozeki.Common;
using Ozeki.Media;


namespace Ozeki.VoIP {
	/// <summary>
	/// Priority header class. 
	/// </summary>
	internal sealed class Priority : Header, ISIPCloneable<Priority> {

		/// <summary>
		/// Gets the PriorityValue.
		/// </summary>
		public PriorityValue PriorityValue { get; private set; }


		/// <summary>
		/// Initializes a Priority SIP header using the provided priority value.
		/// </summary>
		public Priority(PriorityValue pv) {
			PriorityValue = pv;
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.Priority; } }
	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			// The text of the value comes from PriorityValue itself, and a null value throws here.
			return "Priority:" + PriorityValue.SIPStringPart();
		}
		/// <summary>
		/// Creates a new independent Priority header object that is an exact
		/// copy of this one. 
		/// </summary>
		public Priority SIPClone() {
			// The same PriorityValue instance is handed to the copy, not a clone of it.
			return new Priority(PriorityValue);
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this Priority header to another one for equality.
		/// Checks the PriorityValue field.
		/// </summary>
		public override bool Equals(object obj) {
			Priority other = obj as Priority;
			if (other == null) { return false; }
			// Comparison is delegated to PriorityValue.Equals, so its rules decide header
			// equality.
			if (!PriorityValue.Equals(other.PriorityValue)) { return false; }
			return true;

		}
	}
}
