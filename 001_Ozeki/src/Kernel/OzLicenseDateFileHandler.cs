namespace Ozeki
{
    /// <summary>
    /// Where the licence date file is kept; the platform names the folder.
    /// </summary>
    public static class OzLicenseDateFileHandler
    {
        public static string OzekiFolder { get; set; }
    }
}
