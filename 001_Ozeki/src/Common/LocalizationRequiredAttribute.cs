/*
 * An annotation attribute usable on any target that records whether localization is required; the
 * parameterless constructor chains to true.
 */
using System;

namespace Ozeki.Common
{
    [AttributeUsageAttribute(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        public LocalizationRequiredAttribute()
            : this(true)
        {}
        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }
        public bool Required { get; private set; }
    }
}
