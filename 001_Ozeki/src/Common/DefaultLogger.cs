using System;
using System.Threading;

namespace Ozeki.Common
{
    /// <summary>
    /// Default implementation of the ILogger interface.
    /// </summary>
    public class DefaultLogger : ILogger
    {
        private readonly ILogger logger;

        /// <summary>
        /// Creates an instance of Ozeki.Common.DefaultLogger.
        /// </summary>
        /// <param name="logger">Which logger to use to write actual log messages.</param>
        public DefaultLogger(ILogger logger)
        {
            this.logger = logger;
            Clock.Calibrate();            
        }

        /// <summary>
        /// Appends log event.
        /// </summary>
        /// <param name="logEvent">Log event to be appended.</param>
        public void Append(LogEvent logEvent)
        {
            int threadId = Thread.CurrentThread.ManagedThreadId;
            // Strips "VoIPSDK." only from the printed name; the forwarded event keeps the original
            // LoggerName.
            string loggerName = logEvent.LoggerName.Replace("VoIPSDK.", "");
            // Fixed widths keep the columns aligned, e.g. "09:15:02.123 AM| 12|         Info|
            // 90003|Camera -- Camera starting.".
            string text = string.Format("{0}|{1}|{2}|{3}|{4} -- {5}",
                            DateTime.Now.ToString("hh:mm:ss.fff tt"),
                            threadId.ToString().PadLeft(3),
                            logEvent.Level.ToString().PadLeft(13),
                            logEvent.EventCode.ToString().PadLeft(7),
                            loggerName,
                            logEvent.Message);
            // Only the text changes; type, level, name and code are copied unchanged.
            var log = new LogEvent(logEvent.LogType, logEvent.Level, logEvent.LoggerName, logEvent.EventCode, text);
            logger.Append(log);
        }
    }
}
