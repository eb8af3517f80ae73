namespace Ozeki
{
    /// <summary>
    /// A window that shows the web GUI.
    /// </summary>
    public interface IOzBrowserWindow
    {
        void Initialize();
        void SetDefaultWindow(OzBrowserWindowDescription desc);
        OzBrowserWindowDescription DefaultWindow { get; }
        void ShowWindow(OzBrowserWindowDescription desc);
    }
}
