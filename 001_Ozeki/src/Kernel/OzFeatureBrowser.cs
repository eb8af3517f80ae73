using System;

namespace Ozeki
{
    /// <summary>
    /// Shows the web GUI in a browser window of the platform's provider type.
    /// </summary>
    public class OzFeatureBrowser : OzFeature
    {
        public static Type BrowserProviderType { get; set; }

        public static OzFeatureBrowser Instance { get; } = new OzFeatureBrowser();

        IOzBrowserWindow Browser;

        OzFeatureBrowser() { }

        /// <summary>
        /// Creates the browser window of the provider type; the feature is returned for adding.
        /// </summary>
        public OzFeature Setup()
        {
            Browser = (IOzBrowserWindow)Activator.CreateInstance(BrowserProviderType, true);
            return this;
        }

        /// <summary>
        /// Shows the GUI in the default window (a click on the tray icon asks for it).
        /// </summary>
        public void ShowDefaultWindow()
        {
            Browser.ShowWindow(Browser.DefaultWindow);
        }

        protected override void DoStart()
        {
            Browser.Initialize();
            Browser.SetDefaultWindow(new OzBrowserWindowDescription { URL = OzWebserverGui.Instance.GetBrowserRemoteURL() });
        }

        protected override void DoStop()
        {
            (Browser as IDisposable)?.Dispose();
        }
    }
}
