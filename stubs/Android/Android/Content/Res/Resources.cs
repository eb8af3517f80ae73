// Stand-in for the Android API: Android.Content.Res.Resources. An id is looked up by name in the
// generated Resource classes, the value in the part's res/values*/ XML files that the Device copies
// to its res folder (the app's own first).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Runtime;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal Resources()
        {
        }

        public string GetString(int id)
        {
            return findValue(id, "String", "string");
        }

        public bool GetBoolean(int id)
        {
            return bool.Parse(findValue(id, "Boolean", "bool"));
        }

        /// <summary>
        /// The file of a drawable, mipmap or raw resource, e.g. res/.../mipmap-hdpi/square.png; null if none.
        /// </summary>
        internal static string FindFile(int id)
        {
            foreach (var kind in new[] { "Mipmap", "Drawable", "Raw" })
            {
                var name = nameOf(id, kind);
                if (name == null)
                    continue;

                var file = resourceFolders(kind.ToLowerInvariant())
                    .SelectMany(d => Directory.GetFiles(d, name + ".*"))
                    .FirstOrDefault();
                if (file != null)
                    return file;
            }
            return null;
        }

        static string findValue(int id, string kind, string element)
        {
            var name = nameOf(id, kind);
            if (name != null)
            {
                foreach (var file in resourceFolders("values").Where(d => Path.GetFileName(d) == "values").SelectMany(d => Directory.GetFiles(d, "*.xml")))
                {
                    var value = XDocument.Load(file).Root.Elements(element).FirstOrDefault(e => (string)e.Attribute("name") == name);
                    if (value != null)
                        return value.Value.Trim();
                }
            }
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        /// <summary>
        /// The name of the field with this id in a nested class (String, Boolean ...) of a generated
        /// Resource class.
        /// </summary>
        static string nameOf(int id, string kind)
        {
            foreach (var type in DeviceHost.AppTypes().Where(t => t.Name == "Resource"))
            {
                var nested = type.GetNestedType(kind, BindingFlags.Public | BindingFlags.NonPublic);
                var field = nested?.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                    .FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id);
                if (field != null)
                    return field.Name;
            }
            return null;
        }

        /// <summary>
        /// Folders named kind or kind-qualifier under the res folder, the app's (res/app) first.
        /// </summary>
        static IEnumerable<string> resourceFolders(string kind)
        {
            if (!Directory.Exists(DeviceHost.ResourceDir))
                return new string[0];

            var app = Path.Combine(DeviceHost.ResourceDir, "app");
            return Directory.GetDirectories(DeviceHost.ResourceDir, kind + "*", SearchOption.AllDirectories)
                .Where(d => Path.GetFileName(d) == kind || Path.GetFileName(d).StartsWith(kind + "-"))
                .OrderBy(d => d.StartsWith(app) ? 0 : 1)
                .ThenBy(d => d, StringComparer.Ordinal);
        }

        public class NotFoundException : Java.Lang.Throwable
        {
            public NotFoundException(string name) : base(name)
            {
            }
        }
    }
}
