namespace Ozeki.VoIP
{
    /// <summary>
    /// Version of this library, as put into the default user agent and SDP session names.
    /// </summary>
    internal static class VersionHelper
    {
        /// <summary>
        /// The assembly version, such as "1.0.0.0".
        /// </summary>
        public static string GetSDKVersionString()
        {
            return typeof(VersionHelper).Assembly.GetName().Version.ToString();
        }
    }
}
