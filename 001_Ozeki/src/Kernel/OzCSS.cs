namespace Ozeki
{
    /// <summary>
    /// The style of a GUI part.
    /// </summary>
    public class OzCSS
    {
        public OzCSSBox Box { get; } = new OzCSSBox();
    }
}
