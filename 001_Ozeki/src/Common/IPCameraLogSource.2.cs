namespace Ozeki.Common
{
    /// <summary>
    /// Log source for IPCamera related log messages.
    /// </summary>
    public static class IPCameraLogSource
    {
        /// <summary>
        /// Registers all log codes of the IPCamera SDK.
        /// </summary>
        public static void RegisterLogCodes()
        {
            // Codes 90000 to 90004 belong to the IPCamera source; each {n} placeholder is filled
            // from the arguments given when that code is logged.
            LogManager.RegisterLogMessage(LogLevel.Info, 90000, "{0}.");
            LogManager.RegisterLogMessage(LogLevel.Notice, 90001, "Camera created. Domain:{0}, Username:{1}");
            LogManager.RegisterLogMessage(LogLevel.Notice, 90002, "Camera connected: {0}."); 
            LogManager.RegisterLogMessage(LogLevel.Info, 90003, "Camera starting.");
            LogManager.RegisterLogMessage(LogLevel.Notice, 90004, "Camera started: {0}.");
        }
    }
}
