/*
 * Plugs the RFC 5806 Diversion-header parser extension into a given SIP 3261 parser.
 */
namespace Ozeki.VoIP
{
    public class DiversionExtensionFactory : AbstractExtensionFactory
    {
        public override SIPParserExtension CreateSIPParserExtension(SIP3261Parser parser)
        {
            return new RFC5806ParserExtension(parser);
        }
    }
}
