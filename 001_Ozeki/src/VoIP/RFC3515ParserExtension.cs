/*
 * Adds REFER support to the SIP parser: the REFER method token and the Refer-To header, which is
 * also accepted under the short name r. The header value is parsed as a name-address if possible,
 * otherwise as a bare address spec, followed by any parameters separated by semicolons.
 */
namespace Ozeki.VoIP {
    using System.Collections.Generic;

    public class RFC3515ParserExtension : SIPParserExtension {

        public RFC3515ParserExtension(SIP3261Parser itsParser) : base(itsParser) {}

        public override int RFCNumber {
            get { return 3515; }
        }

        public override IEnumerable<int> GetRFCDependencies {
            get { return new[] { 3261 }; }
        }

        public override Method ParseExtensionMethod() {
            if (SIPParser.PString("REFER")) {
                return new Method("REFER");
            }
            return null;
        }

        public override AbstractExtensionHeader ParseExtensionHeader(string headerName) {
            string headerNameLowerInvariant = headerName.ToLower();
            if (!headerNameLowerInvariant.Equals("refer-to") && !headerNameLowerInvariant.Equals("r")) {
                return null;
            }
            // The index is pushed so that a failed name-address attempt can be rewound with
            // PopIndex before retrying as an address spec. When the name-address succeeds,
            // ThrowIndex is called instead.
            SIPParser.PushIndex();
            NameAddress nameaddress = SIPParser.PNameAddr(true);
            AddrSpec addrspec = null;
            if (nameaddress == null) {
                SIPParser.PopIndex();
                addrspec = SIPParser.PAddrSpec("\\;\\r\\n", true);
                if (addrspec == null) {
                    return null;
                }
            } else {
                SIPParser.ThrowIndex();
            }
            List<GenericParam> gps = new List<GenericParam>();
            while (SIPParser.PSemi()) {
                GenericParam gp = SIPParser.PGenericParam();
                if (gp == null) {
                    // A single malformed parameter makes the whole header fail to parse.
                    return null;
                }
                gps.Add(gp);
            }
            return (nameaddress!=null) ?
                (AbstractExtensionHeader) new ReferTo(nameaddress, gps) :
                new ReferTo(addrspec, gps);
        }
    }
}
