// Stand-in for the Android API: Android.Content.ISharedPreferencesEditor.
namespace Android.Content
{
    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        /// <summary>
        /// Writes the changes to the preferences and their file.
        /// </summary>
        void Apply();
    }
}
