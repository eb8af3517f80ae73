namespace Ozeki
{
    /// <summary>
    /// A tab that an item adds to its page: its title, its content and its icon.
    /// </summary>
    public class OzProvidedTabPage
    {
        public string Title { get; }
        public OzGPC Content { get; }
        public string Icon { get; }

        public OzProvidedTabPage(string title, OzGPC content, string icon)
        {
            Title = title;
            Content = content;
            Icon = icon;
        }
    }
}
