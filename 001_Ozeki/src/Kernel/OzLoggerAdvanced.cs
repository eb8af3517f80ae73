using System;

namespace Ozeki
{
    /// <summary>
    /// Log entries for the kernel's own source: exceptions with their text, and debug lines.
    /// </summary>
    public static class OzLoggerAdvanced
    {
        public static void LogException(Exception ex, string message)
        {
            OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Error, message + ": " + ex.Message);
        }

        public static void LogDebug(string message)
        {
            OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Debug, message);
        }
    }
}
