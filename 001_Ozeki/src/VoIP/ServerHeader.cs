using Ozeki.Common;
using Ozeki.Media;


namespace Ozeki.VoIP {
	/// <summary>
	/// Server header class. 
	/// </summary>
	internal sealed class ServerHeader : Header, ISIPCloneable<ServerHeader> {

		/// <summary>
		/// Gets the Value of the Server Header field.
		/// </summary>
		public string Value { get; private set; }
		/// <summary>
		/// Gets the ServerVal.
		/// </summary>
		public System.Collections.Generic.IEnumerable<ServerVal> ServerVals { get; private set; }
	    /// <summary>
	    /// Initializes a ServerHeader SIP header using the provided server values.
	    /// </summary>
	    public ServerHeader(System.Collections.Generic.IEnumerable<ServerVal> serverVals) {
			// Value is worked out once here; it is the server values joined with single spaces.
			ServerVals = serverVals;
			// Value is not worked out again later, so the value list must not be changed after
			// this point.
			Value = ServerVals.InnerSepPrintList(" ");
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.Server; } }
	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			// No space follows the colon.
			return "Server:" + Value;
		}
		/// <summary>
		/// Creates a new independent ServerHeader header object that is an exact
		/// copy of this one. 
		/// </summary>
		public ServerHeader SIPClone() {
			// The constructor runs again on the cloned values, so Value is rebuilt rather than
			// copied.
			return new ServerHeader(ServerVals.SIPCloneEnum());
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this ServerHeader header to another one for equality.
		/// Checks the ServerVals field.
		/// </summary>
		public override bool Equals(object obj) {
			ServerHeader other = obj as ServerHeader;
			if (other == null) { return false; }
			// Only ServerVals are compared; Value follows from them.
			if (!EnumUtils.StructuralEquality(ServerVals, other.ServerVals)) { return false; }
			return true;

		}
	}
}
