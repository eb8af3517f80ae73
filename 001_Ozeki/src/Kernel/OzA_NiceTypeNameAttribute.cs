using System;
using System.Reflection;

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

        /// <summary>
        /// The nice name of an enum value, or its plain name when it has none.
        /// </summary>
        public static string Get(object value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<OzA_NiceTypeNameAttribute>(false);
            return attribute?.NiceName ?? value.ToString();
        }
    }
}
