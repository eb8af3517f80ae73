using System;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;


namespace Ozeki.VoIP {
	/// <summary>
	/// Via header class. 
	/// </summary>
	public sealed class Via : Header, ISIPCloneable<Via> {

		/// <summary>
		/// Set once in the constructor from the first parameter; it stays null when there is no
		/// branch.
		/// </summary>
		private readonly string BranchValue;

		/// <summary>
		/// Gets the ViaParam.
		/// </summary>
		public System.Collections.Generic.IEnumerable<ViaParam> ViaParam { get; private set; }

		/// <summary>
		/// Gets the FirstViaParam.
		/// </summary>
		public ViaParam FirstViaParam { get; private set; }

		/// <summary>
		/// Gets the SentBy.
		/// </summary>
		public OzTuple<string, int?> SentBy { get { return FirstViaParam.SentBy; } }

		/// <summary>
		/// Gets the Branch.
		/// </summary>
		public string Branch { get { return BranchValue; } }

		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.Via; } }

	    /// <summary>
	    /// Initializes a Via SIP header using the provided Via parameters.
	    /// </summary>
	    public Via(System.Collections.Generic.IEnumerable<ViaParam> vp) {
			ViaParam = vp;
			// FirstViaParam is always null during construction, so only an empty list throws here.
			if ( FirstViaParam != null || ViaParam.Count() <= 0 ) { throw new ArgumentException("Invalid via header!"); }
			BranchValue = null;
			FirstViaParam = ViaParam.First();
			// Only the first Via parameter is searched, and the first branch found wins.
			foreach ( var par in FirstViaParam.ViaParams ) {
				if ( par is ViaParams ) {
					var vpar = par as ViaParams;
					if ( vpar.ViaType == ViaParamsType.Branch ) {
						BranchValue = vpar.Value;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Adds a parameter to the first Via parameter.
		/// </summary>
		internal void AddFirstViaParam(ViaParams param) {
			// Changes the first parameter in place; Branch is not read again after this.
			FirstViaParam.ViaParams.Add(param);
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override string SIPStringPart() {
			// Parameters are joined with a bare comma.
			return "Via: " + ViaParam.InnerSepPrintList(",");
		}
		/// <summary>
		/// Creates a new independent Via header object that is an exact
		/// copy of this one. 
		/// </summary>
		public Via SIPClone() {
			// The constructor runs again on the clones, so the branch is found afresh.
			return new Via(ViaParam.SIPCloneEnum());
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this Via header to another one for equality.
		/// Checks the FirstViaParam, Branch, ViaParam and HeaderType fields.
		/// </summary>
		public override bool Equals(object obj) {
			Via other = obj as Via;
			if ( other == null ) { return false; }
			if ( !FirstViaParam.Equals(other.FirstViaParam) ) { return false; }
			// A missing branch only matches another missing branch.
			if ( !string.Equals(Branch, other.Branch) ) { return false; }
			if ( !EnumUtils.StructuralEquality(ViaParam, other.ViaParam) ) { return false; }
			// Always equal for two Via headers, since the type is fixed.
			if ( !HeaderType.Equals(other.HeaderType) ) { return false; }
			return true;

		}
	}
}
