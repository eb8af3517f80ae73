namespace Ozeki.Common
{
    /// <summary>
    /// One log entry. LogType is the first part of the logger name ("SIP", "Network", "NAT" ...),
    /// which selects the level limit of a LogConfig.
    /// </summary>
    public class LogEvent
    {
        public string LogType { get; private set; }

        public LogLevel Level { get; private set; }

        public string LoggerName { get; private set; }

        public int EventCode { get; private set; }

        public string Message { get; private set; }

        public LogEvent(string logType, LogLevel level, string loggerName, int eventCode, string message)
        {
            LogType = logType;
            Level = level;
            LoggerName = loggerName;
            EventCode = eventCode;
            Message = message;
        }
    }
}
