using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Razor attribute. Indicates that the parameter or method is a Razor section.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute
    {
        /// <summary>
        /// Targets methods and parameters and carries no settings.
        /// </summary>
        public RazorSectionAttribute()
        {}
    }
}
