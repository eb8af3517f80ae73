using System;

namespace Ozeki.Common
{
    /// <summary>
    /// ASP.NET MVC attribute. Indicates that the parameter is an MVC editor template.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute
    {
        /// <summary>
        /// Targets parameters only and carries no settings of its own.
        /// </summary>
        public AspMvcEditorTemplateAttribute()
        {}
    }
}
