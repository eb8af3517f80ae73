namespace Ozeki.Droid
{
    /// <summary>
    /// Shared values of the Android connections.
    /// </summary>
    public static class OzC_Android
    {
        /// <summary>
        /// The data contract namespace of the Android connections and their settings.
        /// </summary>
        public const string BaseNamespace = "Ozeki.Android";
    }
}
