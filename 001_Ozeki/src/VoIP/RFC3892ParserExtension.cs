/*
 * Parses the Referred-By header, also accepted under the name b, as either a name-addr or a bare
 * addr-spec followed by semicolon-separated parameters. Each alternative is tried after PushIndex.
 * A failure calls PopIndex before the next alternative is tried from the same point, and a success
 * calls ThrowIndex. A cid parameter must hold a quoted dot-atom@dot-atom-or-host message id, or
 * the whole header fails.
 */
namespace Ozeki.VoIP {
    using System.Collections.Generic;

    public class RFC3892ParserExtension : SIPParserExtension {

        public RFC3892ParserExtension(SIP3261Parser itsParser) : base(itsParser) {}

        public override int RFCNumber {
            get { return 3892; }
        }

        public override IEnumerable<int> GetRFCDependencies {
            get { return new[] { 3261 }; }
        }

        public override AbstractExtensionHeader ParseExtensionHeader(string headerName) {
            // Names are compared in lower case, so Referred-By and REFERRED-BY both match, and any
            // other name returns null.
            var headerNameLowerInvariant = headerName.ToLower();
            if (headerNameLowerInvariant == "referred-by") {
                return PReferredBy();
            } else if (headerNameLowerInvariant == "b") {
                return PReferredBy();
            } else {
                return null;
            }
        }

        public ReferredByHeader PReferredBy() {
            SIPParser.PushIndex();
            NameAddress nameaddress = SIPParser.PNameAddr(false);
            AddrSpec addrspec = null;
            if (nameaddress == null) {
                SIPParser.PopIndex();
                addrspec = SIPParser.PAddrSpec(";\\r\\n", false);
                if (addrspec == null) {
                    return null;
                }
            } else {
                SIPParser.ThrowIndex();
            }
            var gps = new List<GenericParam>();
            // Any malformed parameter makes the whole header parse return null rather than a
            // header with fewer parameters.
            while (SIPParser.PSemi()) {
                GenericParam gp = PReferredIdParam();
                if (gp == null) {
                    return null;
                }
                gps.Add(gp);
            }
            // The addr-spec form is stored as its rendered string, and the name-addr form as the
            // parsed object.
            return (addrspec != null) ?
                new ReferredByHeader(addrspec.SIPStringPart(), gps) :
                new ReferredByHeader(nameaddress, gps);
        }

        private GenericParam PReferredIdParam() {
            SIPParser.PushIndex();
            if (SIPParser.PString("cid") && PSIPCleanMessageId() == null) {
                SIPParser.ThrowIndex();
                return null;
            }
            // Even a valid cid is reparsed as a generic parameter from the saved position, so the
            // cid check only rejects malformed ids.
            SIPParser.PopIndex();
            return SIPParser.PGenericParam();
        }

        private SIPCleanMessageId PSIPCleanMessageId() {
            if (!SIPParser.PLdqout()) {
                return null;
            }
            DotAtom dotAtomFirst = PDotAtom();
            if (!SIPParser.PChar('@')) {
                return null;
            }
            SIPParser.PushIndex();
            string host = null;
            // The right-hand side is tried as a dot-atom first and, if that fails, is reparsed as
            // a host from the same position.
            DotAtom dotAtomSecond = PDotAtom();
            if (dotAtomSecond == null) {
                SIPParser.PopIndex();
                host = SIPParser.PHost();
                if (host == null) {
                    return null;
                }
            } else {
                SIPParser.ThrowIndex();
            }
            if (!SIPParser.PRdqout()) {
                return null;
            }
            return (dotAtomSecond != null) ?
                new SIPCleanMessageId(dotAtomFirst, dotAtomSecond) :
                new SIPCleanMessageId(dotAtomFirst, host);
        }

        private DotAtom PDotAtom() {
            string atom = PAtom();
            if (atom == null) {
                return null;
            }
            var dotAtoms = new List<string>();
            // For example, a.b.c yields atom a with the list [b, c], while a trailing dot with no
            // atom after it returns null.
            while (SIPParser.PChar('.')) {
                string nextAtom = PAtom();
                if (nextAtom == null) {
                    return null;
                }
                dotAtoms.Add(nextAtom);
            }
            return new DotAtom(atom, dotAtoms);
        }

        private string PAtom() {
            return SIPParser.PRegex(@"[A-Za-z0-9\-!%\*_\+`\'~]+");
        }
    }
}
