/*
 * An annotation attribute for a property, field or parameter. The optional name is stored
 * read-only, and the parameterless constructor leaves Name unset.
 */
using System;

namespace Ozeki.Common
{
    [AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, Inherited = true)]
    public sealed class HtmlElementAttributesAttribute : Attribute
    {
        public HtmlElementAttributesAttribute()
        {}

        public HtmlElementAttributesAttribute([NotNull] string name)
        {
            this.Name = name;
        }

        [NotNull]
        public string Name { get; private set; }
    }
}
