using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Tells the obfuscator to keep the name of the marked item.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public sealed class DoNotObfuscateAttribute : Attribute
    {
    }
}
