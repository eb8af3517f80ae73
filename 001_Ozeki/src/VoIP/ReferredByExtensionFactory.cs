/*
 * Supplies the parser extension that lets the SIP parser read Referred-By headers.
 */
namespace Ozeki.VoIP {

    public class ReferredByExtensionFactory : AbstractExtensionFactory {

        public override SIPParserExtension CreateSIPParserExtension(SIP3261Parser parser) {
            return new RFC3892ParserExtension(parser);
        }
    }
}
