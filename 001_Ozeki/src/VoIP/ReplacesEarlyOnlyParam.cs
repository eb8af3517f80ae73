namespace Ozeki.VoIP {
    /// <summary>
    /// Generic param for Replaces header early-only parameter implementation.
    /// </summary>
    internal class ReplacesEarlyOnlyParam : GenericParam, ISIPCloneable<ReplacesEarlyOnlyParam> {
        /// <summary>
        /// Flag parameter that has no value.
        /// </summary>
        public ReplacesEarlyOnlyParam()
            : base("early-only"){
        }

        public new ReplacesEarlyOnlyParam SIPClone() {
            return new ReplacesEarlyOnlyParam();
        }
    }
}
