namespace Ozeki.VoIP {

    /// <summary>
    /// Generic param for Replaces header from tag parameter implementation.
    /// </summary>
    public class ReplacesFromTagParam : GenericParam, ISIPCloneable<ReplacesFromTagParam> {
        /// <summary>
        /// Typed from-tag parameter, so lookups can cast it back to this type.
        /// </summary>
        public ReplacesFromTagParam(string fromTagValue)
            : base("from-tag", fromTagValue) {
        }

        public new ReplacesFromTagParam SIPClone() {
            return new ReplacesFromTagParam(this.Value);
        }
    }
}
