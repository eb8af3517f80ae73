using System;

namespace Ozeki
{
    /// <summary>
    /// The kernel's log: every entry goes to the standard output as one line with its time, level
    /// and source.
    /// </summary>
    public static class OzLogger
    {
        private static readonly object _sync = new object();

        public static OzLogSource DefaultLogSource { get; } = OzLogSource.Create("Kernel");

        public static void Log(OzLogSource source, LogLevel level, string message, params object[] details)
        {
            var line = $"{DateTime.Now:HH:mm:ss.fff} {level} [{source?.Name ?? DefaultLogSource.Name}] {message}";
            foreach (var detail in details)
                line += " " + detail;
            lock (_sync)
                Console.WriteLine(line);
        }
    }
}
