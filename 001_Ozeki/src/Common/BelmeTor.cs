namespace Ozeki.Common
{
    /// <summary>
    /// Ozekiphone SDK.
    /// </summary>
    public static class BelmeTor
    {
        /// <summary>
        /// Log source of the Ozekiphone SDK.
        /// </summary>
        public static OzLogSource LogSource = OzLogSource.Create("SDK");
    }
}
