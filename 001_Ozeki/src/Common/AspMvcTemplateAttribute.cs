using System;

namespace Ozeki.Common
{
    /// <summary>
    /// ASP.NET MVC attribute. Indicates that the parameter is an MVC template.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Parameter)]
    public sealed class AspMvcTemplateAttribute : Attribute
    {
        /// <summary>
        /// Targets parameters only and carries no settings of its own.
        /// </summary>
        public AspMvcTemplateAttribute()
        {}
    }
}
