using System;
using System.Linq;
using System.Text;
using Ozeki.Common;
using Ozeki.Media;


namespace Ozeki.VoIP {
	/// <summary>
	/// ReplyTo header class. 
	/// </summary>
	/// <remarks>
	/// Exactly one of the following must be null:
	/// NameAddress and AddrSpec.
	/// </remarks>
	internal sealed class ReplyTo : Header, IValidation, ISIPCloneable<ReplyTo> {

		/// <summary>
		/// Gets the NameAddress.
		/// </summary>
		public NameAddress NameAddress { get; private set; }

		/// <summary>
		/// Gets the AddrSpec.
		/// </summary>
		public string AddrSpec { get; private set; }

		/// <summary>
		/// Gets the ReplyTo params.
		/// </summary>
		public System.Collections.Generic.IEnumerable<GenericParam> ReplytoParam { get; private set; }

	    /// <summary>
	    /// Initializes a ReplyTo SIP header using the provided name address and replyto parameters.
	    /// </summary>
	    public ReplyTo(NameAddress nameAddress, System.Collections.Generic.IEnumerable<GenericParam> rp) {
			// AddrSpec stays null with this constructor, which keeps IsValid true as long as
			// nameAddress is not null.
			NameAddress = nameAddress;
			ReplytoParam = rp;
		}
	    /// <summary>
	    /// Initializes a ReplyTo SIP header using the provided address spec and replyto parameters.
	    /// </summary>
	    public ReplyTo(string addrSpec, System.Collections.Generic.IEnumerable<GenericParam> rp) {
			// NameAddress stays null with this constructor, so the address spec is written as
			// plain text.
			AddrSpec = addrSpec;
			ReplytoParam = rp;
		}
		/// <summary>
		/// See abstract base class.
		/// </summary>
		public bool IsValid {
			// True only when exactly one of the two address forms is set.
			get { return ( NameAddress == null ) ^ ( AddrSpec == null ); }
		}

		/// <summary>
		/// See abstract base class.
		/// </summary>
		public override HeaderType HeaderType { get { return VoIP.HeaderType.ReplyTo; } }

	    /// <summary>
	    /// See abstract base class.
	    /// </summary>
	    public override string SIPStringPart() {
			StringBuilder stb = new StringBuilder();
			stb.Append("Reply-To: ");
			// A name address is written only when AddrSpec is absent; if both are set, neither is
			// written.
			if ( AddrSpec == null && NameAddress != null ) {
				stb.Append(NameAddress.SIPStringPart());
			}
			// When both are null, Append(null) adds nothing and only the parameters follow.
			if ( NameAddress == null ) {
				stb.Append(AddrSpec);
			}
			// Each parameter is preceded by ';', for example ";a=1;b=2".
			stb.Append(ReplytoParam.FirstSepPrintList(';'));
			return stb.ToString();
		}
		/// <summary>
		/// Creates a new independent ReplyTo header object that is an exact
		/// copy of this one. 
		/// </summary>
		public ReplyTo SIPClone() {
			// Only the name address is cloned; the plain string is shared because strings are
			// immutable.
			if ( NameAddress != null ) { return new ReplyTo(NameAddress.SIPClone(), ReplytoParam.SIPCloneEnum()); }
			else { return new ReplyTo(AddrSpec, ReplytoParam.SIPCloneEnum()); }
		}
		/// <summary>
		/// Clones this object.
		/// </summary>
		public override Header Clone() {
			return SIPClone();
		}

		/// <summary>
		/// Compares this ReplyTo header to another one for equality.
		/// Checks the NameAddress, AddrSpec, and ReplytoParam fields.
		/// </summary>
		public override bool Equals(object obj) {
			ReplyTo other = obj as ReplyTo;
			if (other == null) { return false; }
			// Only fields set on this side are checked, so a header with neither address equals
			// any other header that has the same parameters.
			if (NameAddress != null) {
				if (other.NameAddress == null) { return false; }
				if (!NameAddress.Equals(other.NameAddress)) { return false; }
			}
			if (AddrSpec != null) {
				if (other.AddrSpec == null) { return false; }
				if (!AddrSpec.Equals(other.AddrSpec)) { return false; }
			}
			// Parameters are compared in order.
			if (!EnumUtils.StructuralEquality(ReplytoParam, other.ReplytoParam)) { return false; }
			return true;

		}
	}
}
