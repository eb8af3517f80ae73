/*
 * Holds a Remote-Party-ID header: a name-address plus semicolon-separated tokens, with the calling
 * and called roles worked out once from the "party" token at construction. GetFromSIPMessage scans
 * a request's Remote-Party-ID headers for the first one with the wanted role.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
	public class RemotePartyIDHeader : AbstractExtensionHeader
	{
		public const string HeaderName = "Remote-Party-ID";

		public NameAddress Value { get; private set; }

		/// <summary>
		/// The concrete tokens are kept for SIPStringPart and Clone, while Tokens exposes the same
		/// sequence as IGenericParam for lookups.
		/// </summary>
		IEnumerable<GenericParam> _tokens;
		public IEnumerable<IGenericParam> Tokens { get; private set; }

		public bool IsCalling { get; private set; }
		public bool IsCalled { get; private set; }

		public RemotePartyIDHeader( NameAddress value, IEnumerable<GenericParam> tokens = null )
			: base(RemotePartyIDHeader.HeaderName)
		{
			if (tokens == null)
				tokens = new List<GenericParam>();
			this.Value = value;
			this._tokens = tokens;
			this.Tokens = tokens.Cast<IGenericParam>();
			// Both flags are fixed here, comparing case-insensitively: no party token or an empty
			// one means calling, "called" means called, and any other party value sets neither.
			IsCalling = RemotePartyIDHelper.IsCalling( this.Tokens );
			IsCalled = RemotePartyIDHelper.IsCalled( this.Tokens );
		}

		/// <summary>
		/// Searches the specified token by its name.
		/// </summary>
		/// <param name="name">name of the token</param>
		/// <returns>the token's value. Otherwise returns null.</returns>
		public string GetToken( string name )
		{
			return RemotePartyIDHelper.GetToken( this.Tokens, name );
		}

		public override string SIPStringPart()
		{
			var ret = new System.Text.StringBuilder();
			ret.Append( HeaderName );
			ret.Append( ": " );
			ret.Append( Value.SIPStringPart() );
			// Tokens are written in their stored order, each after a semicolon, following the
			// address.
			foreach (var param in _tokens)
			{
				ret.Append( ";" );
				ret.Append( param.SIPStringPart() );
			}
			return ret.ToString();
		}

		public override Header Clone()
		{
			var tokens = new List<GenericParam>();
			foreach (var param in _tokens)
			{
				tokens.Add( param.SIPClone() );
			}
			// Tokens are cloned one by one, but the clone shares this header's Value instance.
			return new RemotePartyIDHeader( Value, tokens );
		}

		public override bool Equals( object obj )
		{
			var other = obj as RemotePartyIDHeader;
			if (other == null)
				return false;
			if (!Value.Equals( other.Value ))
				return false;
			// The derived role flags are not compared, since they follow from the tokens.
			if (!this.Tokens.StructuralEquality( other.Tokens ))
				return false;
			return true;
		}

		internal static RemotePartyIDHeader GetFromSIPMessage( Request req, bool calling = true )
		{
			var headers = req.GetAbstractExtensionHeaders( RemotePartyIDHeader.HeaderName );
			if (headers == null)
				return null;
			foreach (var header in headers )
			{
				var rpiHeader = header as RemotePartyIDHeader;
				if (rpiHeader != null)
				{
					// Returns the first matching header in the request's order and skips entries
					// of other header types. With calling true, a header with no party token
					// matches.
					if (calling && rpiHeader.IsCalling)
						return rpiHeader;
					if (!calling && rpiHeader.IsCalled)
						return rpiHeader;
				}
			}
			return null;
		}
	}
}
