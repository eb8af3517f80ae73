using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Marks a parameter, property or return value that is never null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
