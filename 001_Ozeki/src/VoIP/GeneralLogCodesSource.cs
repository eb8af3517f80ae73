using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Registers code 0, the code of free-text log entries (the text is the only argument).
    /// </summary>
    public static class GeneralLogCodesSource
    {
        public static void RegisterLogCodes()
        {
            LogManager.RegisterLogMessage(LogLevel.Info, 0, "{0}");
        }
    }
}
