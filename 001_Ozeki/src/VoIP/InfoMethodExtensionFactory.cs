/*
 * Registers INFO support with the SIP stack. The tags add INFO to the allowed methods and
 * application/dtmf-relay to the accepted content types, and the parser extension comes from
 * RFC6086ParserExtension.
 */
namespace Ozeki.VoIP
{
	public class InfoMethodExtensionFactory : AbstractExtensionFactory
	{
		public override SIPStackExtensionTags CreateExtensionTags()
		{
			SIPStackExtensionTags tags = new SIPStackExtensionTags();
			tags.AllowedMethods.Add(Method.SipInfo);
			tags.AcceptRange.Add(new AcceptRange("application", "dtmf-relay"));
			return tags;
		}

		public override SIPParserExtension CreateSIPParserExtension(SIP3261Parser parser)
		{
			return new RFC6086ParserExtension(parser);
		}
	}
}
