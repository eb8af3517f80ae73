/*
 * Represents a Referred-By header plus its parameters. The referrer is either a name-address
 * object or an address spec kept as plain text. The header renders and clones in whichever form it
 * holds, and GetFromSIPMessage turns a request's header into a SIPAddress.
 */
namespace Ozeki.VoIP {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class ReferredByHeader : AbstractExtensionHeader {
        public NameAddress ReferredUriNameAddress { get; private set; }
        public string ReferredUriAddrSpec { get; private set; }
        public IEnumerable<GenericParam> ReferredParams { get; private set; }

        public ReferredByHeader(NameAddress nameAddress, IEnumerable<GenericParam> referredParams)
            : base("Referred-By") {
            ReferredUriNameAddress = nameAddress;
            ReferredParams = referredParams;
        }

        public ReferredByHeader(NameAddress nameAddress)
            : this(nameAddress, new GenericParam[0]) {
        }

        public ReferredByHeader(string addrSpec, IEnumerable<GenericParam> referredParams)
            : base("Referred-By") {
            ReferredUriAddrSpec = addrSpec;
            ReferredParams = referredParams;
        }

        public ReferredByHeader(string addrSpec)
            : this(addrSpec, new GenericParam[0]) {
        }

        public override string SIPStringPart() {
            StringBuilder builder = new StringBuilder();
            builder.Append("Referred-By: ");
            // The text form is checked first, and a header holding neither form throws when
            // rendered.
            if (ReferredUriAddrSpec != null) {
                builder.Append(ReferredUriAddrSpec);
            } else if (ReferredUriNameAddress != null) {
                builder.Append(ReferredUriNameAddress.SIPStringPart());
            } else {
                throw new ArgumentException("Reffereb-By header was invalid.");
            }
            // Each parameter is written with its own leading semicolon.
            foreach (var param in ReferredParams) {
                builder.Append(";").Append(param.SIPStringPart());
            }
            return builder.ToString();
        }

        public override Header Clone() {
            if (ReferredUriAddrSpec != null) {
                return new ReferredByHeader(ReferredUriAddrSpec, ReferredParams.SIPCloneEnum());
            } else {
                return new ReferredByHeader(ReferredUriNameAddress, ReferredParams.SIPCloneEnum());
            }
        }


        internal static SIPAddress GetFromSIPMessage(Request req) {
            // A missing header, or one that did not parse into this type, gives null.
            ReferredByHeader header = req.GetAbstractExtensionHeader("Referred-By") as ReferredByHeader;
            if (header == null) {
                return null;
            }
            if (header.ReferredUriNameAddress != null) {
                var nameAddress = header.ReferredUriNameAddress;
                // The display name comes from the name-address, and the username and address come
                // from its address spec.
                return new SIPAddress(nameAddress.DisplayName, nameAddress.AddrSpec.Username, nameAddress.AddrSpec.Address);
            } else if (!string.IsNullOrEmpty(header.ReferredUriAddrSpec)) {
                // The text form is split on @, so "user@host" gives username "user" and address
                // "host". A spec with no @, or with more than one, falls through to null.
                var split = header.ReferredUriAddrSpec.Split('@');
                if (split.Length == 2) {
                    return new SIPAddress(null, split[0], split[1]);
                }
            }
            return null;
        }
    }
}
