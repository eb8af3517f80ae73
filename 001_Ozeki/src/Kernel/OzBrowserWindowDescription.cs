namespace Ozeki
{
    /// <summary>
    /// A browser window and the page it shows.
    /// </summary>
    public class OzBrowserWindowDescription
    {
        public string URL { get; set; }
    }
}
