using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Indicates that the method assumes all enumerable parameters are enumerated fully. In such case an inspection doesn't consider warning for unevaluated LINQ expression.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Parameter, Inherited = true)]
    public sealed class InstantHandleAttribute : Attribute
    {
        /// <summary>
        /// Targets parameters only and carries no settings of its own.
        /// </summary>
        public InstantHandleAttribute() { }
    }
}
