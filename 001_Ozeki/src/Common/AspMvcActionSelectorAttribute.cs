using System;

namespace Ozeki.Common
{
    /// <summary>
    /// ASP.NET MVC attribute. Marks a parameter or property as an action selector.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : Attribute
    {
        /// <summary>
        /// Targets properties and parameters and carries no settings.
        /// </summary>
        public AspMvcActionSelectorAttribute()
        {}
    }
}
