/*
 * Registers REFER as an allowed method and supplies the parser extension that reads the REFER
 * method and the Refer-To header.
 */
namespace Ozeki.VoIP {

    public class ReferMethodExtensionFactory : AbstractExtensionFactory {

        public override SIPStackExtensionTags CreateExtensionTags() {
            return new SIPStackExtensionTags { AllowedMethods = { "REFER" } };
        }

        public override SIPParserExtension CreateSIPParserExtension(SIP3261Parser parser) {
            return new RFC3515ParserExtension(parser);
        }
    }
}
