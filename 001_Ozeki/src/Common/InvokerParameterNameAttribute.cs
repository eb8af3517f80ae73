using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Indicates that the function argument should be name of the method.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
        /// <summary>
        /// Takes no settings; only its presence on the parameter matters.
        /// </summary>
        public InvokerParameterNameAttribute() { }
    }
}
