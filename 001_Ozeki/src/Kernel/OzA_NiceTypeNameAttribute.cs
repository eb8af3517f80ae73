using System;

namespace Ozeki
{
    /// <summary>
    /// The name a type is shown under in the GUI and the logs.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public class OzA_NiceTypeNameAttribute : Attribute
    {
        public string NiceName { get; }
        public string Plural { get; set; }
        public string ShortName { get; set; }

        public OzA_NiceTypeNameAttribute(string niceName)
        {
            NiceName = niceName;
        }

    }
}
