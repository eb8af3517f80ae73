using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Pure attribute allows to skip calls that do not have any effect on the program - static pure methods, getters.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Method, Inherited = true)]
    public sealed class PureAttribute : Attribute
    {
        /// <summary>
        /// Targets methods only and carries no settings of its own.
        /// </summary>
        public PureAttribute()
        {
        }
    }
}
