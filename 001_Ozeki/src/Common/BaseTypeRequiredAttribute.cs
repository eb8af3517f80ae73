using System;

namespace Ozeki.Common
{
    /// <summary>
    /// When applied to a target attribute, specifies a requirement for any type, which is marked with
    /// target attribute to implement or inherit specific type or types. 
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// Marked with itself and typeof(Attribute), so it may only mark attribute classes.
        /// AllowMultiple lets several base types be required.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }

        [NotNull]
        public Type BaseType { get; private set; }
    }
}
