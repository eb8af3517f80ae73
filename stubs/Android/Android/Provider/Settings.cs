// Stand-in for the Android API: Android.Provider.Settings; the phone's settings table (DeviceHost.Settings).
using Android.Content;
using Android.Runtime;

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            /// <summary>
            /// The setting's value, null when the phone has none.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                return DeviceHost.Settings.TryGetValue(name, out var value) ? value : null;
            }
        }

        public static class System
        {
            public static string GetString(ContentResolver resolver, string name)
            {
                return DeviceHost.Settings.TryGetValue(name, out var value) ? value : null;
            }
        }
    }
}
