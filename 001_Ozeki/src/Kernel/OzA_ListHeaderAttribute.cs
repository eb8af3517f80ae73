using System;

namespace Ozeki
{
    /// <summary>
    /// The header of a list view.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class OzA_ListHeaderAttribute : Attribute
    {
        public OzVisibility AddButtonVisible { get; set; }
    }
}
