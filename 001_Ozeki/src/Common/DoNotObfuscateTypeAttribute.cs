using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Tells the obfuscator to keep the name of the marked type; its members may still be renamed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum, AllowMultiple = false, Inherited = false)]
    public sealed class DoNotObfuscateTypeAttribute : Attribute
    {
    }
}
