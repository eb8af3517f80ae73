/*
 * Represents a Refer-To header whose target is either a name-address or a bare address spec, plus
 * generic parameters. It renders and clones the header in whichever form it holds.
 */
namespace Ozeki.VoIP {
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class ReferTo : AbstractExtensionHeader {

        private AddrSpec addrSpec;
        public NameAddress NameAddress { get; private set; }
        public IEnumerable<GenericParam> GenericParams { get; private set; }
        /// <summary>
        /// When a name-address is held, its inner address spec is returned, so callers get an
        /// address spec from either form.
        /// </summary>
        public AddrSpec AddrSpec {
            get {
                if (NameAddress != null) {
                    return NameAddress.AddrSpec;
                }
                return addrSpec;
            }
        }

        /// <summary>
        /// Each constructor sets only one of the two forms, and the other stays null.
        /// </summary>
        public ReferTo(AddrSpec addrSpec, IEnumerable<GenericParam> gps)
            : base("Refer-To") {
            this.addrSpec = addrSpec;
            GenericParams = gps;
        }

        public ReferTo(NameAddress nameAddress, IEnumerable<GenericParam> gps)
            : base("Refer-To") {
            NameAddress = nameAddress;
            GenericParams = gps;
        }

        public ReferTo(NameAddress nameAddress)
            : this(nameAddress, new GenericParam[0]) {
        }

        public ReferTo(AddrSpec addrSpec)
            : this(addrSpec, new GenericParam[0]) {
        }


        public override string SIPStringPart() {
            StringBuilder sb = new StringBuilder();
            sb.Append("Refer-To: ");
            // The name-address form takes precedence when rendering.
            if (NameAddress != null) {
                sb.Append(NameAddress.SIPStringPart());
            } else if (addrSpec != null) {
                sb.Append(addrSpec.SIPStringPart());
            }
            sb.Append(Util.FirstSepPrintList(GenericParams.Cast<ISIPMessagePart>(), ';'));
            return sb.ToString();
        }

        public override Header Clone() {
            if (NameAddress != null) {
                // The same name-address object is passed to the clone, while the parameter list is
                // cloned.
                return new ReferTo(NameAddress, GenericParams.SIPCloneEnum());
            } else {
                return new ReferTo(addrSpec, GenericParams.SIPCloneEnum());
            }
        }
    }
}
