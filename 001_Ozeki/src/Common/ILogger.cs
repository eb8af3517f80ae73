namespace Ozeki.Common
{
    /// <summary>
    /// A sink of log entries (console, file, syslog ...).
    /// </summary>
    public interface ILogger
    {
        void Append(LogEvent logEvent);
    }
}
