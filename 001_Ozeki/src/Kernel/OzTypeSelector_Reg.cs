using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The kinds of T that a user can pick when making a new item of type T.
    /// </summary>
    public static class OzTypeSelector_Reg<T>
    {
        static readonly List<Type> _types = new List<Type>();

        public static void RegisterType(Type type)
        {
            lock (_types)
            {
                if (!_types.Contains(type))
                    _types.Add(type);
            }
        }
    }
}
