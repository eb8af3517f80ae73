namespace Ozeki.VoIP
{
    /// <summary>
    /// Tells the licence type the SDK runs with. No licence data ships with this build, so the
    /// type is NoLicense.
    /// </summary>
    public class LicenseManager
    {
        private static readonly LicenseManager _instance = new LicenseManager();

        public static LicenseManager Instance
        {
            get { return _instance; }
        }

        public ProductLicenseType LicenseType { get; private set; }

        private LicenseManager()
        {
            LicenseType = ProductLicenseType.NoLicense;
        }
    }
}
