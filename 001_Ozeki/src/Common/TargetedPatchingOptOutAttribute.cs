using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Instructs obfuscator to place DISABLE_TARGETED_PATCHING before JIT compilation of the attributed method.
    /// Optionally takes 'reason' string argument with the description of the reason
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class TargetedPatchingOptOutAttribute : Attribute
    {
        private readonly string m_reason;

        /// <summary>
        /// Instructs obfuscator to place DISABLE_TARGETED_PATCHING before JIT compilation of the attributed method
        /// </summary>
        private TargetedPatchingOptOutAttribute()
        {
        }

        /// <summary>
        /// Instructs obfuscator to place DISABLE_TARGETED_PATCHING before JIT compilation of the attributed method
        /// </summary>
        /// <param name="reason"></param>
        public TargetedPatchingOptOutAttribute(string reason)
        {
            m_reason = reason;
        }

        /// <summary>
        /// Ger the reason of TargetedPatchingOptOut
        /// </summary>
        public string Reason
        {
            get { return m_reason; }
        }
    }
}
