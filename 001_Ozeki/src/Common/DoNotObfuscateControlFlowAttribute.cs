using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Disables control flow obfuscation
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor |
                    AttributeTargets.Method)]
    public sealed class DoNotObfuscateControlFlowAttribute : Attribute
    {
    }
}
