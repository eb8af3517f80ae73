using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A PBX session call that wraps a local call.
    /// </summary>
    public class PBXLocalCall : LocalCallWrapper, IPBXSessionCall
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PBXLocalCall"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="call">The call.</param>
        public PBXLocalCall(IExtensionBase owner, AbstractLocalCall call): base(call)
        {
            // Owner is set after the base constructor runs, so the wrapped call has no PBX owner
            // during base construction.
            Owner = owner;
        }
    }
}
