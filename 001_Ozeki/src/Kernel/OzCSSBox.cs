namespace Ozeki
{
    /// <summary>
    /// The size and place of a GUI part's box.
    /// </summary>
    public class OzCSSBox
    {
        public BoxPosition? Position { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string MarginLeft { get; set; }
        public string MarginRight { get; set; }
    }
}
