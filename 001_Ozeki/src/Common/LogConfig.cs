namespace Ozeki.Common
{
    /// <summary>
    /// The most detailed levels an attached logger receives: SIPLogLevel for entries of the SIP loggers,
    /// LogLevel for all others. Both start at the level given.
    /// </summary>
    public class LogConfig
    {
        public LogLevel LogLevel { get; set; }

        public LogLevel SIPLogLevel { get; set; }

        public LogConfig(LogLevel logLevel)
        {
            LogLevel = logLevel;
            SIPLogLevel = logLevel;
        }

        /// <summary>
        /// True if an entry of this type and level passes.
        /// </summary>
        internal bool Accepts(string logType, LogLevel level)
        {
            var limit = logType == "SIP" ? SIPLogLevel : LogLevel;
            return level <= limit;
        }
    }
}
