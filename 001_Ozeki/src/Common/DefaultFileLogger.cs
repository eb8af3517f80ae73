namespace Ozeki.Common
{
    /// <summary>
    /// Ozeki.Common.DefaultFileLogger is a wrapper class for file logging.
    /// </summary>
    public class DefaultFileLogger : ILogger
    {
        /// <summary>
        /// Kept beside the wrapping logger because only FileLogger exposes Close.
        /// </summary>
        private FileLogger fileLogger;
        private ILogger logger;

        /// <summary>
        /// Creates an instance of Ozeki.Common.DefaultFileLogger.
        /// </summary>
        /// <param name="path">Location of the file to be written.</param>
        public DefaultFileLogger(string path)
            : this(path, false)
        {
        }

        /// <summary>
        /// Creates an instance of Ozeki.Common.DefaultFileLogger.
        /// </summary>
        /// <param name="path">Where to save the log messages.</param>
        /// <param name="append">Sets if logs will be continued or will be written from the beggining.</param>
        public DefaultFileLogger(string path, bool append)
        {
            fileLogger = new FileLogger(path, append);
            // Routing through DefaultLogger prefixes each line with time, thread, level, code and
            // logger name before it reaches the file.
            logger = new DefaultLogger(fileLogger);
        }

        /// <summary>
        /// Closes the FileLogger.
        /// </summary>
        public void Close()
        {
            // Append must not be called after this, since the file writer is closed.
            fileLogger.Close();
        }

        /// <summary>
        /// Appends log event.
        /// </summary>
        /// <param name="logEvent">Log event to be appended.</param>
        public void Append(LogEvent logEvent)
        {
            logger.Append(logEvent);
        }
    }
}
