namespace Ozeki.Common
{
    /// <summary>
    /// A named log of the library. Entries go to the loggers attached to Logger.
    /// </summary>
    public interface ILog
    {
        string Name { get; }

        /// <summary>
        /// Logs a ready message under the given level and code.
        /// </summary>
        void Log(LogLevel level, int code, string message);

        /// <summary>
        /// Logs the message registered for the code, filled with args.
        /// </summary>
        void LogWithCode(int code, params object[] args);
    }
}
