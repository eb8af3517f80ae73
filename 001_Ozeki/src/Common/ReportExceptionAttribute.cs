using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Enables reporting all exceptions caught by these methods via GetEncryptedExceptionLog()
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class ReportExceptionAttribute : Attribute
    {
    }
}
