namespace Ozeki
{
    /// <summary>
    /// The product's names.
    /// </summary>
    public static class Labeling
    {
        public const string ProductTitle = "EvreLin";

        /// <summary>
        /// The app's package, used for notification tags and intent action names; the manifest
        /// names the same package.
        /// </summary>
        public const string AndroidPackageName = "com.lanvizo.evrelin";
    }
}
