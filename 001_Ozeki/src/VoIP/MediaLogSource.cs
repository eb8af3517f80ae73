/*
 * Registers a log level and message text with LogManager for each media-handler and conference log
 * code. The static flag is set only after every message is in, so later calls return at once.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Registers the messages of the media handlers attached to calls and of the conference room.
    /// </summary>
    public static class MediaLogSource
    {
        /// <summary>
        /// Stays false until all eight messages below are registered; while it is false, every call
        /// registers the whole set again.
        /// </summary>
        private static bool registered;

        public static void RegisterLogCodes()
        {
            if (registered)
                return;

            // Some codes are literal numbers and others are VoIPLogCode values; both go through
            // the same LogManager.RegisterLogMessage call.
            LogManager.RegisterLogMessage(LogLevel.Debug, 55503, "Call is already in the conference. CallID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 55504, "Conference started");
            LogManager.RegisterLogMessage(LogLevel.Debug, 55505, "Conference stopped");
            LogManager.RegisterLogMessage(LogLevel.Trace, VoIPLogCode.ClassCreated, "Created");
            LogManager.RegisterLogMessage(LogLevel.Trace, VoIPLogCode.ClassDisposed, "Disposed");
            LogManager.RegisterLogMessage(LogLevel.Debug, VoIPLogCode.AttachedToCall, "Attached to call. CallID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, VoIPLogCode.Detached, "Detached from call");
            LogManager.RegisterLogMessage(LogLevel.Debug, VoIPLogCode.MediaReceiverFormatsChanged, "Media receiver formats changed: {0}");

            registered = true;
        }
    }
}
