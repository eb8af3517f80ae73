using System;
using System.Collections.Concurrent;

namespace Ozeki.Common
{
    /// <summary>
    /// Hands out the named logs and keeps the message registered for each log code.
    /// </summary>
    public static class LogManager
    {
        private static readonly ConcurrentDictionary<string, ILog> _logs = new ConcurrentDictionary<string, ILog>();
        private static readonly ConcurrentDictionary<int, OzTuple<LogLevel, string>> _messages = new ConcurrentDictionary<int, OzTuple<LogLevel, string>>();

        /// <summary>
        /// The same name gives the same log.
        /// </summary>
        public static ILog GetLogger(string name)
        {
            return _logs.GetOrAdd(name ?? string.Empty, n => new NamedLog(n));
        }

        /// <summary>
        /// Registers the level and the message template ({0}, {1} ... for the arguments) of a code.
        /// Registering a code again replaces it.
        /// </summary>
        public static void RegisterLogMessage(LogLevel level, int code, string message)
        {
            _messages[code] = new OzTuple<LogLevel, string>(level, message);
        }

        /// <summary>
        /// Logs the registered message of the code filled with args. An unregistered code, or a
        /// template that does not fit the arguments, logs the arguments as they are at Info level.
        /// </summary>
        public static void LogWithCode(ILog logger, int code, params object[] args)
        {
            if (logger == null || !Logger.Opened)
                return;

            args = args ?? new object[0];
            OzTuple<LogLevel, string> entry;
            if (_messages.TryGetValue(code, out entry))
            {
                string message;
                try
                {
                    message = string.Format(entry.Item2, args);
                }
                catch (FormatException)
                {
                    message = entry.Item2 + " " + string.Join(" ", args);
                }
                logger.Log(entry.Item1, code, message);
                return;
            }
            logger.Log(LogLevel.Info, code, string.Join(" ", args));
        }
    }
}
