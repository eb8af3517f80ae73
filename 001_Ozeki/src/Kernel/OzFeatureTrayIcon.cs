using System;

namespace Ozeki
{
    /// <summary>
    /// The program's icon in the platform's tray; the platform names the provider type. The icon
    /// tells the user of the messages that the connections hand to the kernel, and a click on it
    /// shows the GUI's window.
    /// </summary>
    public static class OzFeatureTrayIcon
    {
        static readonly object _sync = new object();
        static IOzTrayIcon _trayIcon;

        public static Type TrayIconProviderType { get; set; }

        /// <summary>
        /// Shows the message on the tray icon, which is made of the provider type on first use.
        /// Without a provider type the program has no tray icon.
        /// </summary>
        public static void ShowMessage(OzMessage message)
        {
            lock (_sync)
            {
                if (_trayIcon == null && TrayIconProviderType != null)
                {
                    _trayIcon = (IOzTrayIcon)Activator.CreateInstance(TrayIconProviderType, true);
                    _trayIcon.OnClick += (sender, e) => OzFeatureBrowser.Instance.ShowDefaultWindow();
                }
                _trayIcon?.ShowMessage(message);
            }
        }
    }
}
