using System;

namespace Ozeki.Common
{
    /// <summary>
    /// ASP.NET MVC attribute. If applied to a parameter, indicates that this parameter
    /// is an MVC area. If applied to a method, the MVC area name is
    /// calculated automatically based on the usage inside its MVC controller class.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Parameter)]
    public sealed class AspMvcAreaAttribute : PathReferenceAttribute
    {
        /// <summary>
        /// Derives from PathReferenceAttribute and targets parameters only. This constructor leaves
        /// AnonymousProperty unset; the other sets it from the given name.
        /// </summary>
        public AspMvcAreaAttribute()
        {}

        public AspMvcAreaAttribute([NotNull] string anonymousProperty)
        {
            this.AnonymousProperty = anonymousProperty;
        }

        /// <summary>
        /// Gets the parameter of anonymous type.
        /// Used to pass additional parameters to MVC area. Property of anonymous type represents route parameter.
        /// </summary>
        [NotNull]
        public string AnonymousProperty
        {
            get;
            private set;
        }
    }
}
