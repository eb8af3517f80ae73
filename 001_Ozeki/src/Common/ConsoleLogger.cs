using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Ozeki.Common.ConsoleLogger prints log messages into the console.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        /// <summary>
        /// Appends log event.
        /// </summary>
        /// <param name="logEvent">Log event to be appended.</param>
        public void Append(LogEvent logEvent)
        {
            // Writes logger name, event code and message separated by spaces; the level is not
            // printed.
            Console.WriteLine("{0} {1} {2}", logEvent.LoggerName, logEvent.EventCode, logEvent.Message);
        }
    }
}
