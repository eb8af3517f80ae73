namespace Ozeki.VoIP
{
    /// <summary>
    /// Licence type of the product. Full is 0, so only an activated licence reads as the default
    /// (CallManagerExtensions).
    /// </summary>
    public enum ProductLicenseType
    {
        Full,
        Expired,
        NoLicense
    }
}
