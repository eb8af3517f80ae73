/*
 * Parses the Reason header for the SIP parser, and ReasonExtensionFactory supplies this extension
 * to the stack. The header is a protocol token with optional semicolon parameters, repeated after
 * commas. The "cause" and "text" parameters become typed objects, ProtocolCause with an integer
 * and ReasonText with a quoted string. Any other parameter is read as a generic one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
	public class RFC3326ParserExtension : SIPParserExtension
	{
		public RFC3326ParserExtension( SIP3261Parser itsParser ) : base(itsParser) { }
           
		public override int RFCNumber { get { return 3326; } }

		public override AbstractExtensionHeader ParseExtensionHeader( string headerName )
		{
			if (!headerName.ToLower().Equals( "reason" ))
				return null;
			ReasonValue reason = PReasonValue();
			// A header without a leading protocol token is rejected; further values are read only
			// while a comma follows.
			if (reason == null)
				return null;
			var addons = SIPParser.Many(
				() =>
				{
					SIPParser.SkipSpaces();
					if (!SIPParser.PChar( ',' ))
						return null;
					return PReasonValue();
				}
			).Cast<ReasonValue>();

			return new ReasonHeader(reason, addons);
		}

		private ReasonValue PReasonValue()
		{
			SIPParser.SkipSpaces();
			string protocol = SIPParser.PToken();
			if (protocol == null)
				return null;
			IEnumerable<GenericParam> reasonParams = SIPParser.Many
				(
					() =>
					{
						SIPParser.SkipSpaces();
						if (!SIPParser.PChar( ';' ))
							return null;
						SIPParser.SkipSpaces();
						return PReasonParam();
					}
				).Cast<GenericParam>();
			return new ReasonValue( protocol, reasonParams );
		}

		private GenericParam PReasonParam()
		{
			// Matching "cause" or "text" consumes the name first, so if the "=value" part then
			// fails, null is returned instead of falling back to a generic parameter.
			if (SIPParser.PString( "cause" ))
				return PProtocolCause();
			if (SIPParser.PString( "text" ))
				return PReasonText();
			return SIPParser.PGenericParam();
		}

		private GenericParam PReasonText()
		{
			if (!SIPParser.PString( "=" ))
				return null;
			string text = SIPParser.PQuotedString();
			if (text == null)
				return null;
			return new ReasonText( text );
		}

		private ProtocolCause PProtocolCause()
		{
			if (!SIPParser.PString( "=" ))
				return null;
			// For example "cause=200" gives ProtocolCause(200), while a value that is not an
			// integer gives null.
			int? cause = SIPParser.PInt();
			if (!cause.HasValue)
				return null;
            return new ProtocolCause(cause.Value);
		}
	}

	public class ReasonExtensionFactory : AbstractExtensionFactory
	{
		public override SIPParserExtension CreateSIPParserExtension( SIP3261Parser parser )
		{
			return new RFC3326ParserExtension( parser );
		}
	}
}
