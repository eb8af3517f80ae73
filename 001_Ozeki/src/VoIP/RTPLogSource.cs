/*
 * Registers a level and message text with LogManager for each video packetizing and depacketizing
 * log code. The static flag is set at the end, after which every call returns at once.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Registers the messages of the video packet providers (packetizing and depacketizing
    /// errors).
    /// </summary>
    public static class RTPLogSource
    {
        /// <summary>
        /// Stays false until all seven messages are registered.
        /// </summary>
        private static bool registered;

        public static void RegisterLogCodes()
        {
            if (registered)
                return;

            // All seven are logged at error level, and each text has a single {0} placeholder.
            LogManager.RegisterLogMessage(LogLevel.Error, 20500, "H.263+ packetizing failed: {0}");
            LogManager.RegisterLogMessage(LogLevel.Error, 20501, "H.263+ depacketizing failed: {0}");
            LogManager.RegisterLogMessage(LogLevel.Error, 20502, "H.263 packetizing failed: {0}");
            LogManager.RegisterLogMessage(LogLevel.Error, 20503, "H.263 depacketizing failed: {0}");
            LogManager.RegisterLogMessage(LogLevel.Error, 20504, "H.264 packetizing failed: {0}");
            LogManager.RegisterLogMessage(LogLevel.Error, 20505, "H.264 depacketizing failed: {0}");
            LogManager.RegisterLogMessage(LogLevel.Error, 20506, "MPEG-4 packetizing failed: {0}");

            registered = true;
        }
    }
}
