// Stand-in for the Xamarin.Essentials API: Preferences, kept in the app's shared preferences
// "<package>.xamarinessentials" (a file under the device's data folder).
using Android.App;
using Android.Content;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static ISharedPreferences store()
        {
            return Application.Context.GetSharedPreferences(Application.Context.PackageName + ".xamarinessentials", FileCreationMode.Private);
        }

        public static bool Get(string key, bool defaultValue)
        {
            return store().GetBoolean(key, defaultValue);
        }

        public static void Set(string key, bool value)
        {
            var editor = store().Edit();
            editor.PutBoolean(key, value);
            editor.Apply();
        }
    }
}
