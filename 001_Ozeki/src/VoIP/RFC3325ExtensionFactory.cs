/*
 * Parses the P-Asserted-Identity, P-Preferred-Identity and Remote-Party-ID headers for the SIP
 * parser, and RFC3325ExtensionFactory hands this parser extension to the stack. Header names are
 * matched case-insensitively. The two identity headers share one routine that reads a name-address
 * followed by comma-separated further ones. Remote-Party-ID reads one name-address followed by
 * semicolon-separated generic parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
	public class RFC3325ParserExtension : SIPParserExtension
	{
		public RFC3325ParserExtension( SIP3261Parser parser ) : base(parser) {}
			

		public override int RFCNumber
		{
			get { return 3325; }
		}

		public override System.Collections.Generic.IEnumerable<int> GetRFCDependencies
		{
			get { return new int[] { 3261 }; }
		}

		public override AbstractExtensionHeader ParseExtensionHeader(string headerName)
		{
			string headerNameToLower = headerName.ToLower();
			if (headerNameToLower == "p-asserted-identity")
				return ParsePAssertedID( PIdentityType.PAssertedIdentity );
			else if (headerNameToLower == "p-preferred-identity")
				return ParsePAssertedID( PIdentityType.PPreferredIdentity );
			else if (headerNameToLower == "remote-party-id")
				return  ParseRemotePartyID();
			// Any other header name yields null.
			return null;
		}

		public PIdentityHeader ParsePAssertedID( PIdentityType type )
		{
			SIPParser.SkipSpaces();
			var nameAddr = SIPParser.PNameAddr(false);
			// A missing first address rejects the whole header; the list lambda returns null when
			// no comma follows, which ends the further addresses.
			if (nameAddr == null)
				return null;
			IEnumerable<NameAddress> names = SIPParser.Many( () =>
				{
					SIPParser.SkipSpaces();
					if (!SIPParser.PChar( ',' ))
						return null;
					return SIPParser.PNameAddr(false);
				}
			).Cast<NameAddress>();
			return new PIdentityHeader( type, nameAddr, names );
		}

		private RemotePartyIDHeader ParseRemotePartyID()
		{
			SIPParser.SkipSpaces();
			// Unlike the identity headers, a null name-address is not rejected here and is passed
			// to the header as it is.
			var nameAddr = SIPParser.PNameAddr(false);

			IEnumerable< GenericParam > gParams = SIPParser.Many( () =>
				{
					SIPParser.SkipSpaces();
					if (!SIPParser.PChar( ';' ))
						return null;
					return SIPParser.PGenericParam();
				}
			).Cast<GenericParam>();

			return new RemotePartyIDHeader( nameAddr, gParams );
		}
	}

	public class RFC3325ExtensionFactory : AbstractExtensionFactory
	{
		public override SIPParserExtension CreateSIPParserExtension( SIP3261Parser parser )
		{
			return new RFC3325ParserExtension( parser );
		}
	}
}
