namespace Ozeki
{
    /// <summary>
    /// Something the page loads in its head for a GUI part.
    /// </summary>
    public class OzHtmlHead
    {
    }
}
