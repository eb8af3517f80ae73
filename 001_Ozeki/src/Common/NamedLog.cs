namespace Ozeki.Common
{
    /// <summary>
    /// The ILog that LogManager hands out: it builds LogEvents under its name and passes them to
    /// Logger.
    /// </summary>
    internal class NamedLog : ILog
    {
        private readonly string _logType;

        public string Name { get; private set; }

        public NamedLog(string name)
        {
            Name = name;
            var dot = name.IndexOf('.');
            _logType = dot < 0 ? name : name.Substring(0, dot);
        }

        public void Log(LogLevel level, int code, string message)
        {
            if (!Logger.Opened)
                return;
            Logger.Append(new LogEvent(_logType, level, Name, code, message));
        }

        public void LogWithCode(int code, params object[] args)
        {
            LogManager.LogWithCode(this, code, args);
        }
    }
}
