using System.Collections.Concurrent;

namespace Ozeki.Common
{
    /// <summary>
    /// Custom data that the application keeps on a phone line or call, by name.
    /// </summary>
    public class PropertyCollection : ConcurrentDictionary<string, object>
    {
    }
}
