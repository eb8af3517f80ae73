using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Tells the obfuscator not to remove the marked item even if it looks unused.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public sealed class DoNotPruneAttribute : Attribute
    {
    }
}
