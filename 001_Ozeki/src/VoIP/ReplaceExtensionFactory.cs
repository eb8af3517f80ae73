/*
 * Supplies the parser extension that lets the SIP parser read Replaces headers.
 */
namespace Ozeki.VoIP {

    public class ReplaceExtensionFactory : AbstractExtensionFactory {

        public override SIPParserExtension CreateSIPParserExtension(SIP3261Parser parser) {
            return new ReplaceParserExtension(parser);
        }
    }
}
