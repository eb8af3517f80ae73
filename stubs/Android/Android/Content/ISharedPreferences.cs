// Stand-in for the Android API: Android.Content.ISharedPreferences.
namespace Android.Content
{
    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        bool GetBoolean(string key, bool defValue);

        ISharedPreferencesEditor Edit();
    }
}
