namespace Ozeki.Common
{
    /// <summary>
    /// Names shared by the library's parts.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Root of the PBX session loggers; a session logs under "PBX.Session.{sessionID}...".
        /// </summary>
        public const string Logger_PBX_Session = "PBX.Session";
    }
}
