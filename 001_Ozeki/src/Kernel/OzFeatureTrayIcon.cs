using System;

namespace Ozeki
{
    /// <summary>
    /// The program's icon in the platform's tray; the platform names the provider type.
    /// </summary>
    public static class OzFeatureTrayIcon
    {
        public static Type TrayIconProviderType { get; set; }
    }
}
