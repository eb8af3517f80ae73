using System;

namespace Ozeki
{
    /// <summary>
    /// The description a type is shown with in the GUI.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class OzA_DescriptionAttribute : Attribute
    {
        public string Description { get; set; }
        public string Description100 { get; set; }

        public OzA_DescriptionAttribute() { }

        public OzA_DescriptionAttribute(string description)
        {
            Description = description;
        }
    }
}
