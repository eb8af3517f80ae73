// Stand-in for the Android API: Java.Lang.Class, mapping Java class names to .NET types.
using System;
using System.Linq;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>
    /// A Java class name over a .NET type. The name is the type's lower-cased namespace and its name
    /// (for example "lanvizo.OzAlarmService"), so FromType(t).Name and ForName(name) round-trip.
    /// </summary>
    public sealed class Class : Object
    {
        internal Type Type { get; }

        Class(Type type)
        {
            Type = type;
        }

        public string Name => JavaName(Type);

        public static Class FromType(Type type)
        {
            return new Class(type);
        }

        /// <summary>
        /// Looks the name up among the types of the loaded assemblies that use this stand-in.
        /// </summary>
        public static Class ForName(string className)
        {
            var type = DeviceHost.AppTypes().FirstOrDefault(t => JavaName(t) == className);
            if (type == null)
                throw new ClassNotFoundException(className);
            return new Class(type);
        }

        static string JavaName(Type type)
        {
            var name = type.FullName.Substring(type.Namespace == null ? 0 : type.Namespace.Length + 1).Replace('+', '$');
            return type.Namespace == null ? name : type.Namespace.ToLowerInvariant() + "." + name;
        }
    }
}
