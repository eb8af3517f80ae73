/*
 * Defines the arguments handed to a call logger, plus a DebugLogger whose LogWrite discards every
 * entry.
 */
using System;

namespace Ozeki.VoIP
{
    public class LogEventArgs : EventArgs
    {
        public string LoggerPrefix { get; set; }
        public string Message { get; set; }
        public LogLevel LogLevel { get; set; }
    }

    internal class DebugLogger : ICallLogger
    {
        public void LogWrite(LogEventArgs args)
        {
        }
    }
}
