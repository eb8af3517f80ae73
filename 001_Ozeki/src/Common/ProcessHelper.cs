using System.Diagnostics;

namespace Ozeki.Common
{
    /// <summary>
    /// Questions about the processes of the machine.
    /// </summary>
    internal static class ProcessHelper
    {
        /// <summary>
        /// True if a process with this name (without ".exe") runs and can be seen. Android shows
        /// a program only its own process.
        /// </summary>
        public static bool IsProcessRunning(string processName)
        {
            var processes = Process.GetProcessesByName(processName);
            foreach (var process in processes)
                process.Dispose();
            return processes.Length > 0;
        }
    }
}
