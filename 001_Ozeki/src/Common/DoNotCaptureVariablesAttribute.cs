using System;
using System.Runtime.CompilerServices;

namespace Ozeki.Common
{
    /// <summary>
    ///     Prevents passing local variables from encloding method to code blocks contained there
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor |
                    AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false)]
    public sealed class DoNotCaptureVariablesAttribute : Attribute
    {
    }
}
