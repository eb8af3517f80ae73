using System.Collections.Concurrent;

namespace Ozeki
{
    /// <summary>
    /// A named source of log entries. Sources are kept by name, so creating one twice gives the same
    /// object.
    /// </summary>
    public class OzLogSource
    {
        private static readonly ConcurrentDictionary<string, OzLogSource> _sources = new ConcurrentDictionary<string, OzLogSource>();

        public string Name { get; }

        private OzLogSource(string name)
        {
            Name = name;
        }

        public static OzLogSource Create(string name)
        {
            return _sources.GetOrAdd(name, n => new OzLogSource(n));
        }

        public static bool Exists(string name, out OzLogSource source)
        {
            return _sources.TryGetValue(name, out source);
        }

        public override string ToString() => Name;
    }
}
