using System;

namespace Ozeki
{
    /// <summary>
    /// The icon files a type is shown with in the GUI.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class OzA_IconAttribute : Attribute
    {
        public string Icon { get; }
        public string Mini16x16 { get; set; }

        public OzA_IconAttribute(string icon)
        {
            Icon = icon;
        }
    }
}
