/*
 * Parses the Replaces header into a call ID and parameters. The to-tag, from-tag and early-only
 * parameters become their typed classes, so later lookups can cast to them.
 */
namespace Ozeki.VoIP {
    using System.Collections.Generic;

    public sealed class ReplaceParserExtension : SIPParserExtension {

        public ReplaceParserExtension(SIP3261Parser sipParser) : base(sipParser) {}

        public override int RFCNumber {
            get { return 3891; }
        }

        public override AbstractExtensionHeader ParseExtensionHeader(string headerName) {
            // The header name must match exactly, including case, and no short form is accepted.
            if (!headerName.Equals("Replaces")) {
                return null;
            }
            // The call ID is everything up to the first semicolon.
            string callId = SIPParser.PRegex("[^;]+");
            if (callId == null) {
                return null;
            }
            var replacesParams = new List<GenericParam>();
            while (SIPParser.PSemi()) {
                GenericParam gp = SIPParser.PGenericParam();
                if (gp == null) {
                    return null;
                }
                // Parameters with any other name are kept as plain GenericParam.
                if (gp.Name.Equals("to-tag")) {
                    gp = new ReplacesToTagParam(gp.Value);
                } else if (gp.Name.Equals("from-tag")) {
                    gp = new ReplacesFromTagParam(gp.Value);
                } else if (gp.Name.Equals("early-only")) {
                    gp = new ReplacesEarlyOnlyParam();
                }
                replacesParams.Add(gp);
            }
            return new ReplacesHeader(callId, replacesParams);
        }
    }
}
