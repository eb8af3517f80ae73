/*
 * Holds a Replaces header as a call id plus parameters and renders it either as a header line or
 * as a URI parameter. It also reads a request's Replaces header into a dialog identity. Only the
 * first Replaces header is used, and it yields a ReplacesInfo only when both to-tag and from-tag
 * are present.
 */
namespace Ozeki.VoIP {
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Extension header implementation for Replace header.
    /// </summary>
    public class ReplacesHeader : AbstractExtensionHeader {
        public string CallID { get; private set; }
        public IEnumerable<GenericParam> ReplacesParam { get; private set; }

        public ReplacesHeader(string callID, IEnumerable<GenericParam> replacesParam) : base("Replaces") {
            this.CallID = callID;
            ReplacesParam = replacesParam;
        }

        public ReplacesHeader(string callID, string fromTag, string toTag) : base("Replaces") {
            this.CallID = callID;
            // The to-tag parameter is placed before the from-tag, so both renderings list it
            // first.
            ReplacesParam = new GenericParam[] { new ReplacesToTagParam(toTag), new ReplacesFromTagParam(fromTag) };
        }

        public override string SIPStringPart() {
            var builder = new StringBuilder();
            builder.Append("Replaces: ");
            builder.Append(this.CallID);
            foreach (var param in ReplacesParam) {
                builder.Append(';').Append(param.SIPStringPart());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Carries the same content as SIPStringPart, but is written as Replaces=callid with no
        /// space, for use inside a URI.
        /// </summary>
        public string ToSIPStringURIParam() {
            var builder = new StringBuilder();
            builder.Append("Replaces=").Append(this.CallID);
            foreach (var param in ReplacesParam) {
                builder.Append(';').Append(param.SIPStringPart());
            }
            return builder.ToString();
        }


        public override Header Clone() {
            return new ReplacesHeader(this.CallID, ReplacesParam.SIPCloneEnum());
        }

        /// <summary>
        /// Serves callers that need only the dialog info and discards the header count.
        /// </summary>
        internal static ReplacesInfo GetFromSIPMessage(Request req) {
            int headerCount;
            return GetFromSIPMessage(req, out headerCount);
        }

        internal static ReplacesInfo GetFromSIPMessage(Request req, out int headerCount) {
            headerCount = 0;
            // headerCount reports every Replaces header found, even when later checks reject the
            // first one and null is returned.
            var list = req.GetAbstractExtensionHeaders("Replaces");
            if(list.Count == 0) {
                return null;
            }
            headerCount = list.Count;
            // A first header of some other extension header type is treated as absent.
            var replaces = list[0] as ReplacesHeader;
            if (replaces == null) {
                return null;
            }
            // Tags are looked up by name and must also be of the Replaces tag parameter types, so
            // a missing tag of either kind gives null.
            var toTag = Util.GetNamedParam(replaces.ReplacesParam, "to-tag") as ReplacesToTagParam;
            if (toTag == null) {
                return null;
            }
            var fromTag = Util.GetNamedParam(replaces.ReplacesParam, "from-tag") as ReplacesFromTagParam;
            if (fromTag == null) {
                return null;
            }
            // to-tag becomes the dialog's local tag and from-tag its remote tag, as the DialogID
            // constructor orders them here.
            return new ReplacesInfo(new DialogID(replaces.CallID, toTag.Value, fromTag.Value));
        }
    }
}
