using Ozeki.Common;
using Ozeki.Media;


namespace Ozeki.VoIP {
	/// <summary>
	/// Route header class. 
	/// </summary>
	internal sealed class Route : Header, ISIPCloneable<Route> {

		/// <summary>
		/// Gets the RouteParams.
		/// </summary>
		public System.Collections.Generic.IEnumerable<RouteParam> RouteParam { get; private set; }

	    /// <summary>
	    /// Initializes a Route SIP header using the provided route params.
	    /// </summary>
	    public Route(System.Collections.Generic.IEnumerable<RouteParam> pr) {
			RouteParam = pr;
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.Route; } }
	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			// Route parameters are joined with ", " after "Route: ".
			return "Route: " + RouteParam.InnerSepPrintList(", ");
		}
		/// <summary>
		/// Creates a new independent Route header object that is an exact
		/// copy of this one. 
		/// </summary>
		public Route SIPClone() {
			// Each route parameter is cloned, so the copy shares no parameter objects.
			return new Route(RouteParam.SIPCloneEnum());
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this Route header to another one for equality.
		/// Checks the RouteParam field.
		/// </summary>
		public override bool Equals(object obj) {
			Route other = obj as Route;
			if (other == null) { return false; }
			// Order matters, and each element is compared by its own Equals.
			if (!EnumUtils.StructuralEquality(RouteParam, other.RouteParam)) { return false; }
			return true;

		}
	}
}
