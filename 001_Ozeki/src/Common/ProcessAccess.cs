using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Access rights asked for when a process is opened (the Windows PROCESS_* flags).
    /// </summary>
    [Flags]
    public enum ProcessAccess
    {
    }
}
