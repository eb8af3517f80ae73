namespace Ozeki.VoIP {

    /// <summary>
    /// Generic param for Replace header to tag parameter implementation.
    /// </summary>
    public class ReplacesToTagParam : GenericParam, ISIPCloneable<ReplacesToTagParam> {
        /// <summary>
        /// Typed to-tag parameter, so lookups can cast it back to this type.
        /// </summary>
        public ReplacesToTagParam(string toTagValue)
            : base("to-tag", toTagValue) {
        }

        public new ReplacesToTagParam SIPClone() {
            return new ReplacesToTagParam(this.Value);
        }
    }
}
