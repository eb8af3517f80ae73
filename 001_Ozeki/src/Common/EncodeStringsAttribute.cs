using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Enables string encoding in specified parts of code
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor |
                    AttributeTargets.Method)]
    public sealed class EncodeStringsAttribute : Attribute
    {
    }
}
