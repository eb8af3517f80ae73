using System;

namespace Ozeki.Common
{
    /// <summary>
    /// ASP.NET MVC attribute. Indicates that the parameter or method refers to an MVC view.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcViewAttribute : PathReferenceAttribute
    {
        /// <summary>
        /// Derives from PathReferenceAttribute; it targets methods and parameters.
        /// </summary>
        public AspMvcViewAttribute()
        {}
    }
}
