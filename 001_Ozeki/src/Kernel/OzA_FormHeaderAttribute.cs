using System;

namespace Ozeki
{
    /// <summary>
    /// The header of a configuration form.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class OzA_FormHeaderAttribute : Attribute
    {
        public string DescriptionTitle { get; set; }
        public string DescriptionLabel { get; set; }
        public OzButtonSet ButtonType { get; set; } = OzButtonSet.OkCancel;
    }
}
