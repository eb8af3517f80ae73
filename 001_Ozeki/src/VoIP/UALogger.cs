/*
 * Small level-tagged logger for a named class. The four public methods pass an INFO, WARN, DEBUG
 * or ERROR tag to one private Log method. Logging is off until Enabled is set to true.
 */
using System;
using System.Text;

namespace Ozeki.VoIP
{
    [Obsolete("Normal loggerre lecserelni")]
    internal class UALogger
    {
        // --- Properties ---
        public string ClassName { get; private set; }
        public bool Enabled { get; set; }

        // --- Construction ---
        public UALogger(string className)
        {
            ClassName = className;
            // Off by default, so every Log call returns immediately until a caller enables it.
            Enabled = false;
        }

        // --- Public methods ---
        public void LogInfo(string msg, params object[] args)
        {
            Log("INFO", msg, args);
        }

        public void LogWarn(string msg, params object[] args)
        {
            Log("WARN", msg, args);
        }

        public void LogDebug(string msg, params object[] args)
        {
            Log("DEBUG", msg, args);
        }

        public void LogError(string msg, params object[] args)
        {
            Log("ERROR", msg, args);
        }

        // --- Private methods ---
        private void Log(string level, string msg, params object[] args)
        {
            // The check runs before any formatting, so a disabled logger never parses the format
            // string or touches the arguments.
            if (!Enabled)
                return;

            StringBuilder sb = new StringBuilder();
            // A null format provider makes AppendFormat use the current culture for the arguments.
            sb.AppendFormat(null, msg, args);
            sb.ToString();
        }
    }
}
