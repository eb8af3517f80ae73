using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ozeki.Common
{
    /// <summary>
    /// Type search over every assembly loaded into the application domain.
    /// </summary>
    public static class OzReflection
    {
        /// <summary>
        /// Types that derive from or implement baseType, baseType itself left out. With
        /// onlyInstantiable true, abstract classes and interfaces are left out too. Assemblies whose
        /// types cannot be read are skipped.
        /// </summary>
        public static Type[] FindDerivedTypesInAllAssemblies(Type baseType, bool onlyInstantiable)
        {
            var result = new List<Type>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                catch
                {
                    continue;
                }

                foreach (Type type in types)
                {
                    if (type == null || type == baseType || !baseType.IsAssignableFrom(type))
                        continue;
                    if (onlyInstantiable && (type.IsAbstract || type.IsInterface))
                        continue;
                    result.Add(type);
                }
            }
            return result.ToArray();
        }
    }
}
