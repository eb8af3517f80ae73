/*
 * Models the P-Asserted-Identity and P-Preferred-Identity headers: one leading name-address plus
 * optional further ones, with the header name taken from the PIdentityType. SIPStringPart writes
 * them comma-separated after the name. Clone copies each address through SIPClone.
 * GetFromSIPMessage reads back only the first address, as a SIPAddress.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
	public class PIdentityHeader : AbstractExtensionHeader
	{
		public PIdentityType Type { get; private set; }			 
		public NameAddress Value { get; private set; }			 
		public IEnumerable<NameAddress> OtherValues { get; private set; }			 
		
		public PIdentityHeader( PIdentityType type, NameAddress nameAddress, IEnumerable<NameAddress> otherValues = null )
			: base(type.AsString())
		{
			this.Type = type;
			this.Value = nameAddress;
			// A null list becomes empty so SIPStringPart, Clone and Equals can enumerate it
			// without null checks.
			this.OtherValues = otherValues ?? new List<NameAddress>();
		}

		public override bool Equals( object obj )
		{
			var other = obj as PIdentityHeader;
			if (other == null)
				return false;
			// Type is not compared, so an asserted and a preferred header carrying the same
			// addresses are equal.
			if (!this.Value.Equals( other.Value ))
				return false;
			if (!this.OtherValues.StructuralEquality( other.OtherValues ))
				return false;
			return true;
		}

		public override string SIPStringPart()
		{
			var ret = new System.Text.StringBuilder();
			ret.Append( Type.AsString() );
			ret.Append( ": " );
			ret.Append( Value.SIPStringPart() );
			// Each further address is appended after a bare comma, with no space, following the
			// first one.
			foreach (var naddr in OtherValues)
			{
				ret.Append( "," );
				ret.Append( naddr.SIPStringPart() );
			}
			return ret.ToString();
		}

		public override Header Clone()
		{
			var otherValues = new List<NameAddress>();
			foreach (var naddr in this.OtherValues)
			{
				otherValues.Add( naddr.SIPClone() );
			}
			return new PIdentityHeader( this.Type, this.Value.SIPClone(), otherValues );
		}

		/// <summary>
		/// Parses either the P-Asserted-Identity or the P-Preferred-Identity header.
		/// </summary>
		/// <param name="req">Request message containing the requested header.</param>
		/// <param name="pIdentityType">Type of the header. It can be P-Asserted-Identity or P-Preferred-Identity.</param>
		internal static SIPAddress GetFromSIPMessage( Request req, PIdentityType pIdentityType)
		{
			// Null when the request has no header of this name or it is stored as some other
			// header type.
			var pIdentityHeader = req.GetAbstractExtensionHeader( pIdentityType.AsString() ) as PIdentityHeader;
			if (pIdentityHeader == null)
				return null;
			if (pIdentityHeader.Value == null)
				return null;
			return pIdentityHeader.Value.ToSIPAddress();
		}

	}
}
