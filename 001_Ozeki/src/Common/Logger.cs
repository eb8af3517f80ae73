using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Common
{
    /// <summary>
    /// The library's log output. Entries reach the attached loggers, each through its LogConfig,
    /// while the output is open.
    /// </summary>
    public static class Logger
    {
        private static readonly object _sync = new object();
        private static Dictionary<ILogger, LogConfig> _loggers = new Dictionary<ILogger, LogConfig>();

        public static bool Opened { get; private set; }

        public static void Open()
        {
            Opened = true;
        }

        public static void Close()
        {
            Opened = false;
        }

        /// <summary>
        /// Attaching a logger again replaces its config.
        /// </summary>
        public static void Attach(ILogger logger, LogConfig config)
        {
            lock (_sync)
            {
                var loggers = new Dictionary<ILogger, LogConfig>(_loggers);
                loggers[logger] = config;
                _loggers = loggers;
            }
        }

        public static void Detach(ILogger logger)
        {
            lock (_sync)
            {
                var loggers = new Dictionary<ILogger, LogConfig>(_loggers);
                loggers.Remove(logger);
                _loggers = loggers;
            }
        }

        /// <summary>
        /// The configs of the attached loggers.
        /// </summary>
        internal static IEnumerable<LogConfig> Configs
        {
            get { return _loggers.Values.ToList(); }
        }

        /// <summary>
        /// Hands the entry to every attached logger whose config accepts it. A failing logger does
        /// not stop the others.
        /// </summary>
        internal static void Append(LogEvent logEvent)
        {
            if (!Opened)
                return;
            foreach (var item in _loggers)
            {
                if (!item.Value.Accepts(logEvent.LogType, logEvent.Level))
                    continue;
                try
                {
                    item.Key.Append(logEvent);
                }
                catch
                {
                }
            }
        }
    }
}
