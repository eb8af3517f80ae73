using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP {
	/// <summary>
	/// To header class. 
	/// </summary>
	/// <remarks>
	/// Either NameAddress or AddrSpec must be not null, but not both. This can be
	/// checked through the IsValid method.
	/// </remarks>
	public sealed class To : Header, IValidation, ISIPCloneable<To> {

		/// <summary>
		/// Gets the NameAddress.
		/// </summary>
		public NameAddress NameAddress { get; private set; }

		/// <summary>
		/// Gets the AddrSpec.
		/// </summary>
		public AddrSpec AddrSpec { get; private set; }


		/// <summary>
		/// Gets the To params.
		/// </summary>
		public System.Collections.Generic.IEnumerable<GenericParam> ToParam { get; private set; }

		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.To; } }

		/// <summary>
		/// Holds the parameter that FindTagParam or CreateTagParam chose; it stays null when there
		/// is none.
		/// </summary>
		private ToParam TagParamValue;

		/// <summary>
		/// Gets the DisplayName.
		/// </summary>
		public string DisplayName {
			get {
				if ( NameAddress != null ) { return NameAddress.DisplayName; }
				return null;
			}
		}

		/// <summary>
		/// Gets the username of the To SIP header field.
		/// </summary>
		public string Username {
			// Throws when both NameAddress and AddrSpec are null.
			get { return NameAddress != null ? NameAddress.AddrSpec.Username : AddrSpec.Username; }
		}
		/// <summary>
		/// Gets the hostname of the To SIP header field.
		/// </summary>
		public string Hostname {
			get { return NameAddress != null ? NameAddress.AddrSpec.Address : AddrSpec.Address; }
		}
		/// <summary>
		/// Gets the username and the hostname of the To SIP header field.
		/// </summary>
		public string UsernameAndHostname {
			get { return NameAddress != null ? NameAddress.AddrSpec.GetUserHost() : AddrSpec.GetUserHost(); }
		}

		/// <summary>
		/// Gets the AddrSpecType.
		/// </summary>
		public AddrSpecType AddrSpecType {
			get { return NameAddress != null ? NameAddress.AddrSpec.Type : AddrSpec.Type; }
		}
		/// <summary>
		/// Gets a bool value if IsValid
		/// </summary>
		public bool IsValid {
			// Because == binds tighter than ^, this is true only when exactly one address form is
			// set.
			get { return NameAddress == null ^ AddrSpec == null; }
		}

		/// <summary>
		/// Gets the Tag from the ToParams.
		/// </summary>
		public ToParam TagParam {
			get { return TagParamValue; }
		}

		/// <summary>
		/// Gets the Address.
		/// </summary>
		public AddrSpec Address {
			get { return NameAddress != null ? NameAddress.AddrSpec : AddrSpec; }
		}

		/// <summary>
		/// Initializes a To SIP header using the provided name address and parameters.
		/// </summary>
		public To(NameAddress nameAddress, System.Collections.Generic.IEnumerable<GenericParam> tp) {
			NameAddress = nameAddress;
			ToParam = tp;
			// Must run after ToParam is set, since it walks that list.
			FindTagParam();
		}

		/// <summary>
		/// Initializes a To SIP header using the provided address and parameters.
		/// </summary>
		public To(AddrSpec address, System.Collections.Generic.IEnumerable<GenericParam> tp) {
			AddrSpec = address;
			ToParam = tp;
			FindTagParam();
		}


		/// <summary>
		/// other.NameAddress must not be null here, and AddrSpec is shared rather than cloned.
		/// </summary>
		internal To(To other, string tag) {
			NameAddress = other.NameAddress.SIPClone();
			AddrSpec = other.AddrSpec;
			CopyParamsAndReplaceTag(other.ToParam, tag);
		}

		private void CopyParamsAndReplaceTag(System.Collections.Generic.IEnumerable<GenericParam> ogps, string tag) {
			// TagParam is always null at this point when it is called from the constructor, so the
			// method does not return early.
			if ( TagParam != null ) { return; }
			var cloneParams = new List<GenericParam>();
			// With no parameters, the new tag becomes the only parameter.
			if ( ogps.Count() == 0 ) {
				TagParamValue = new ToParam(tag); cloneParams.Add(TagParamValue);
			}
			else {
				foreach ( var param in ogps ) {
					// Existing ToParam entries are replaced by the new tag, and each other
					// parameter is cloned.
					if ( param is ToParam ) {
						TagParamValue = new ToParam(tag);
						cloneParams.Add(TagParamValue);
					}
					else {
						cloneParams.Add(param.SIPClone());
					}
				}
				if ( TagParamValue == null ) {
					TagParamValue = new ToParam(tag); cloneParams.Add(TagParamValue);
				}
			}
			ToParam = cloneParams;
		}

		void FindTagParam() {
			// The first ToParam found is taken as the tag; a null list throws here.
			foreach ( var p in ToParam ) {
				if ( p is ToParam ) {
					TagParamValue = p as ToParam;
					break;
				}
			}
		}

		internal To(NameAddress nameAddress) {
			NameAddress = nameAddress;
			// No tag is set, so TagParam stays null.
			ToParam = new List<GenericParam>(0);
		}

		internal To(AddrSpec addrSpec) {
			AddrSpec = addrSpec;
			ToParam = new List<GenericParam>(0);
		}

		internal To(NameAddress nameAddress, string tag) {
			NameAddress = nameAddress;
			CreateTagParam(tag);
		}

		internal To(AddrSpec address, string tag) {
			AddrSpec = address;
			CreateTagParam(tag);
		}

		private void CreateTagParam(string tag) {
			// A tag header always holds exactly one parameter, the tag itself.
			ToParam = new ToParam[] { new ToParam(tag) };
			TagParamValue = ((ToParam[])ToParam)[0];
		}

		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override string SIPStringPart() {
			var stb = new System.Text.StringBuilder();
			stb.Append("To: ");
			// If both address forms are set, neither is written.
			if ( NameAddress == null ) { stb.Append(AddrSpec.SIPStringPart()); }
			else if ( AddrSpec == null ) { stb.Append(NameAddress.SIPStringPart()); }
			// The parameters follow as ";"-prefixed items.
			stb.Append(ToParam.FirstSepPrintList(';'));
			return stb.ToString();
		}

		/// <summary>
		/// Creates a new independent To header object that is an exact
		/// copy of this one. 
		/// </summary>
		public To SIPClone() {
			var clonedParams = new GenericParam[ToParam.Count()]; int i;
			i = 0; foreach ( var gp in ToParam ) {
				if ( gp is ToParam ) { clonedParams[i++] = ( (ToParam)gp ).SIPClone(); }
				else { clonedParams[i++] = gp.SIPClone(); }
			}
			if ( AddrSpec != null ) {
				// AddrSpec is shared here, while a NameAddress is cloned below.
				return new To(AddrSpec, clonedParams);
			}
			return new To(NameAddress.SIPClone(), clonedParams);
		}

		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this To header to another one for equality.
		/// Checks the NameAddress, AddrSpec, ToParam and TagParam fields.
		/// </summary>
		public override bool Equals(object obj) {
			To other = obj as To;
			if ( other == null ) { return false; }
			// Only fields set on this side are checked, so the check is one-sided.
			if ( NameAddress != null ) {
				if ( other.NameAddress == null ) { return false; }
				if ( !NameAddress.Equals(other.NameAddress) ) { return false; }
			}
			if ( AddrSpec != null ) {
				if ( other.AddrSpec == null ) { return false; }
				if ( !AddrSpec.Equals(other.AddrSpec) ) { return false; }
			}
			if ( !EnumUtils.StructuralEquality(ToParam, other.ToParam) ) { return false; }
			// The tag comes from ToParam, so this repeats the check made on the list just above.
			if ( TagParam != null ) {
				if ( other.TagParam == null ) { return false; }
				if ( !TagParam.Equals(other.TagParam) ) { return false; }
			}
			return true;

		}
	}
}
