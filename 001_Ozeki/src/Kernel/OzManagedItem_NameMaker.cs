using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// Names for new items: the type's nice name (its short name when it has one) in one word, with
    /// a number that counts the items named after it, e.g. "LightSensor1", "LightSensor2".
    /// </summary>
    public static class OzManagedItem_NameMaker
    {
        static readonly Dictionary<string, int> _counts = new Dictionary<string, int>();

        public static string CreateNameByType(Type t, object item)
        {
            var attribute = t.GetCustomAttribute<OzA_NiceTypeNameAttribute>(false);
            var niceName = attribute == null ? t.Name : attribute.ShortName ?? attribute.NiceName;
            var baseName = string.Concat(niceName.Split(new[] { ' ', '_', '-' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1)));
            lock (_counts)
            {
                _counts.TryGetValue(baseName, out int count);
                _counts[baseName] = ++count;
                return baseName + count;
            }
        }
    }
}
