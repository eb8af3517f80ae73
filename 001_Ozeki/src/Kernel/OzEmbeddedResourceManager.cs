using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// Finds the program's resources by their file name: the files built into the program's
    /// assembly (and the assemblies added with CacheResourcesFromAssembly), and the files in the
    /// Resources folder of the data folder, where the platform unpacks its own.
    /// </summary>
    public class OzEmbeddedResourceManager
    {
        public static OzEmbeddedResourceManager Instance { get; } = new OzEmbeddedResourceManager();

        readonly List<Assembly> _assemblies = new List<Assembly> { typeof(OzEmbeddedResourceManager).Assembly };

        /// <summary>
        /// Adds the files built into the assembly to those searched.
        /// </summary>
        public void CacheResourcesFromAssembly(Assembly assembly)
        {
            lock (_assemblies)
            {
                if (!_assemblies.Contains(assembly))
                    _assemblies.Add(assembly);
            }
        }

        /// <summary>
        /// The resource whose name is the file name or ends with "." and it; false when there is none.
        /// </summary>
        public bool TryGetResource(string fileName, out OzEmbeddedResource resource, bool ignoreCase = false)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            Assembly[] assemblies;
            lock (_assemblies)
                assemblies = _assemblies.ToArray();

            foreach (var assembly in assemblies)
            {
                var name = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, fileName, comparison) || n.EndsWith("." + fileName, comparison));
                if (name != null)
                {
                    resource = new OzEmbeddedResource(name, () => assembly.GetManifestResourceStream(name));
                    return true;
                }
            }
            resource = null;
            return false;
        }

        /// <summary>
        /// The file with the file name of the path in the Resources folder of the data folder or in
        /// one of its subfolders; false when there is none.
        /// </summary>
        public bool GetResourceFromDirectory_SearchByName(string path, out OzEmbeddedResource resource)
        {
            resource = null;
            var dir = Path.Combine(OzFileManager.DataDir, "Resources");
            if (!Directory.Exists(dir))
                return false;

            var file = Directory.EnumerateFiles(dir, Path.GetFileName(path), SearchOption.AllDirectories).FirstOrDefault();
            if (file != null)
                resource = new OzEmbeddedResource(file, () => File.OpenRead(file));
            return resource != null;
        }
    }
}
