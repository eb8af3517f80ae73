using System;

namespace Ozeki.Common
{
    /// <summary>
    /// ASP.NET MVC attribute. If applied to a parameter, indicates that
    ///  this parameter is an MVC controller. If applied to a method, the MVC controller name is
    /// calculated automatically based on the usage inside MVC controller class.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcControllerAttribute : Attribute
    {
        /// <summary>
        /// AnonymousProperty is optional and names an anonymous-type property. This constructor
        /// leaves it unset. Targets methods and parameters alike.
        /// </summary>
        public AspMvcControllerAttribute()
        {}

        public AspMvcControllerAttribute([NotNull] string anonymousProperty)
        {
            this.AnonymousProperty = anonymousProperty;
        }

        [NotNull]
        public string AnonymousProperty
        {
            get;
            private set;
        }
    }
}
