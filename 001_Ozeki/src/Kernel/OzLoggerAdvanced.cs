using System;

namespace Ozeki
{
    /// <summary>
    /// Log entries of exceptions with their text (under the kernel's own source or a given one), and
    /// debug lines.
    /// </summary>
    public static class OzLoggerAdvanced
    {
        public static void LogException(Exception ex, string message)
        {
            LogException(OzLogger.DefaultLogSource, ex, message);
        }

        public static void LogException(OzLogSource source, Exception ex, string message)
        {
            OzLogger.Log(source, LogLevel.Error, message + ": " + ex.Message);
        }

        public static void LogDebug(string message)
        {
            OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Debug, message);
        }
    }
}
