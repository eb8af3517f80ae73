using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Tells not to seal marked type
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class DoNotSealTypeAttribute : Attribute
    {
    }
}
