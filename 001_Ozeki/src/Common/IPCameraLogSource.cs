/*
 * Registers five IP camera log message templates with LogManager, codes 90000 to 90004 at Warning
 * or Detail level, each with its own placeholders.
 */
namespace Ozeki.Common {
    public static class IPCameraLogSource {
        public static void RegisterLogCodes() {
            LogManager.RegisterLogMessage(LogLevel.Warning, 90000, "{0}.");
            LogManager.RegisterLogMessage(LogLevel.Detail, 90001, "Camera created. Domain:{0}, Username:{1}");
            LogManager.RegisterLogMessage(LogLevel.Detail, 90002, "Camera connected: {0}.");
            LogManager.RegisterLogMessage(LogLevel.Warning, 90003, "Camera starting.");
            LogManager.RegisterLogMessage(LogLevel.Detail, 90004, "Camera started: {0}.");
        }
    }
}
