using System;

namespace Ozeki.Common
{
    /// <summary>
    /// ASP.NET MVC attribute. Indicates that the parameter is an MVC master page.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute
    {
        /// <summary>
        /// Targets parameters only and carries no settings of its own.
        /// </summary>
        public AspMvcMasterAttribute()
        {}
    }
}
