using System;

namespace Ozeki.Common
{
    /// <summary>
    /// ASP.NET MVC attribute. If applied to a parameter, indicates that 
    /// the parameter is an MVC action.If applied to a method, the MVC action name is 
    /// calculated automatically based on the usage inside MVC controller class.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcActionAttribute : Attribute
    {
        /// <summary>
        /// AnonymousProperty is optional and names an anonymous-type property. This constructor
        /// leaves it unset. Targets methods and parameters.
        /// </summary>
        public AspMvcActionAttribute()
        {}
        public AspMvcActionAttribute([NotNull] string anonymousProperty)
        {
            AnonymousProperty = anonymousProperty;
        }

        [NotNull]
        public string AnonymousProperty { get; private set; }
    }
}
