using System;

namespace Ozeki
{
    /// <summary>
    /// Puts a property into the columns of a list view.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class OzA_ListAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }

        public OzA_ListAttribute(string name)
        {
            Name = name;
        }
    }
}
