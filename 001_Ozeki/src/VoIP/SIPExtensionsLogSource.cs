/*
 * Registers the level and text of the subscription and event-package log messages with LogManager
 * under codes 38000 to 38008, so that code which logs by number can find them. A static flag makes
 * any call after the first return without registering again.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Log codes of SIP Extensions
    /// </summary>
    public static class SIPExtensionsLogSource
    {
        /// <summary>
        /// Set only after every message has been registered, so it stays false until a call has run
        /// to the end.
        /// </summary>
        private static bool registered = false;

        /// <summary>
        /// Registers log codes using Ozeki.Common.LogManager
        /// </summary>
        public static void RegisterLogCodes()
        {
            if (registered) return;
            LogManager.RegisterLogMessage(LogLevel.Information, 38000, "Subscription created. Account:{0}, EventType:{1}, Side:{2}, Expires:{3}, EventID:{4}, Refresh:{5}");
            LogManager.RegisterLogMessage(LogLevel.Information, 38001, "Subscription Expires value updated. Value:{0}");
            LogManager.RegisterLogMessage(LogLevel.Information, 38002, "State changed to {0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 38003, "Refresh timer restarted");
            LogManager.RegisterLogMessage(LogLevel.Debug, 38004, "Refresh timer started");
            LogManager.RegisterLogMessage(LogLevel.Debug, 38005, "Refresh timer stopped");
            LogManager.RegisterLogMessage(LogLevel.Debug, 38008, "Refreshing subscription");
            LogManager.RegisterLogMessage(LogLevel.Information, 38006, "Event package received. ContentType:{0}, Body:{1}");
            LogManager.RegisterLogMessage(LogLevel.Information, 38007, "Subscription closed");
            registered = true;
        }
    }
}
