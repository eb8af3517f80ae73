using System;

namespace Ozeki.Common
{
    /// <summary>
    /// ASP.NET MVC attribute. Allows disabling view error inspections for a class or method.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AspMvcSupressViewErrorAttribute : Attribute
    {
        /// <summary>
        /// Targets classes and methods and carries no settings of its own.
        /// </summary>
        public AspMvcSupressViewErrorAttribute()
        {}
    }
}
