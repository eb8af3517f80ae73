using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// JSON serialization of data contracts. A saved file names the object's type on its first
    /// line, so Load gives back an object of the type that was saved. A member may hold any data
    /// contract class of the program (a connection's settings are of the connection's own type).
    /// </summary>
    public static class OzSerialize
    {
        static readonly Lazy<Type[]> KnownTypes = new Lazy<Type[]>(() => typeof(OzSerialize).Assembly.GetTypes()
            .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.IsDefined(typeof(DataContractAttribute), false))
            .ToArray());

        public static string Serialize(object obj)
        {
            return Serialize(obj, obj.GetType());
        }

        static string Serialize(object obj, Type type)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(type, KnownTypes.Value).WriteObject(stream, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T Deserialize<T>(string json)
        {
            return (T)Deserialize(json, typeof(T));
        }

        static object Deserialize(string json, Type type)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                return new DataContractJsonSerializer(type, KnownTypes.Value).ReadObject(stream);
        }

        public static void Save(object obj, string path)
        {
            File.WriteAllText(path, obj.GetType().AssemblyQualifiedName + "\n" + Serialize(obj));
        }

        public static object Load(string path)
        {
            var text = File.ReadAllText(path);
            var newLine = text.IndexOf('\n');
            var type = Type.GetType(text.Substring(0, newLine), true);
            return Deserialize(text.Substring(newLine + 1), type);
        }
    }
}
