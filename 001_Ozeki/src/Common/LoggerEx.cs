using System.Linq;

namespace Ozeki.Common
{
    /// <summary>
    /// Questions about the attached loggers.
    /// </summary>
    public static class LoggerEx
    {
        /// <summary>
        /// True if an attached logger takes Trace entries, the level at which the transports log
        /// every packet's bytes.
        /// </summary>
        public static bool NetworkTraceLevelEnabled()
        {
            return Logger.Configs.Any(config => config.LogLevel >= LogLevel.Trace);
        }
    }
}
