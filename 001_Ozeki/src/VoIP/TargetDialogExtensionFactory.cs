/*
 * Supplies the RFC 4538 parser extension that reads Target-Dialog headers.
 */
namespace Ozeki.VoIP
{
	public class TargetDialogExtensionFactory : AbstractExtensionFactory
	{
		public override SIPParserExtension CreateSIPParserExtension(SIP3261Parser parser)
		{
			return new RFC4538ParserExtension(parser);
		}
	}
}
