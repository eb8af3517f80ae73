using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Enables control flow obfuscation
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor |
                    AttributeTargets.Method)]
    public sealed class ObfuscateControlFlowAttribute : Attribute
    {
    }
}
