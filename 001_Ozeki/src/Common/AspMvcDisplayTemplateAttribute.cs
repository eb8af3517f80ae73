using System;

namespace Ozeki.Common
{
    /// <summary>
    /// ASP.NET MVC attribute. Indicates that the parameter is an MVC display template.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute
    {
        /// <summary>
        /// Targets parameters only and carries no settings of its own.
        /// </summary>
        public AspMvcDisplayTemplateAttribute()
        {}
    }
}
