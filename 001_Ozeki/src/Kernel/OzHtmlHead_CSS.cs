namespace Ozeki
{
    /// <summary>
    /// A style sheet the page loads.
    /// </summary>
    public class OzHtmlHead_CSS : OzHtmlHead
    {
        public string File { get; }

        public OzHtmlHead_CSS(string file)
        {
            File = file;
        }
    }
}
