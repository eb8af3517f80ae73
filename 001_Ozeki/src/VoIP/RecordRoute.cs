using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP {
	/// <summary>
	/// RecordRoute header class. 
	/// </summary>
	internal sealed class RecordRoute : Header, ISIPCloneable<RecordRoute> {

		/// <summary>
		/// Gets the RecRoute objects.
		/// </summary>
		public System.Collections.Generic.IEnumerable<RecRoute> RecRoute {
			get; private set;
		}
	    /// <summary>
	    /// Initializes a RecordRoute SIP header using the provided record routes.
	    /// </summary>
	    public RecordRoute(System.Collections.Generic.IEnumerable<RecRoute> r) {
			RecRoute = r;
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.RecordRoute; } }
	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			// Routes are joined with a bare comma and no space follows the colon.
			return "Record-Route:" + RecRoute.InnerSepPrintList(",");
		}
		/// <summary>
		/// Creates a new independent RecordRoute header object that is an exact
		/// copy of this one. 
		/// </summary>
		public RecordRoute SIPClone() {
			// Each route is cloned, so the copy owns its own route objects.
			return new RecordRoute(RecRoute.SIPCloneEnum());
		}

		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this RecordRoute header to another one for equality.
		/// Checks the RecRoute fields.
		/// </summary>
		public override bool Equals(object obj) {
			RecordRoute other = obj as RecordRoute;
			if (other == null) { return false; }
			// Routes are compared in order, item by item.
			if (!EnumUtils.StructuralEquality(RecRoute, other.RecRoute)) { return false; }
			return true;

		}
	}
}
