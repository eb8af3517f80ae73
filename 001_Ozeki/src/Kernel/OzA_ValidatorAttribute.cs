using System;

namespace Ozeki
{
    /// <summary>
    /// The validator that checks a form value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class OzA_ValidatorAttribute : Attribute
    {
        public Type ValidatorType { get; }

        public OzA_ValidatorAttribute(Type validatorType)
        {
            ValidatorType = validatorType;
        }
    }
}
