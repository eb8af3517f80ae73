// Stand-in for the Android API: Android.Content.ContentResolver (only handed to Settings).
namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver()
        {
        }

        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return Android.Provider.ContactsProvider.Query(uri, projection, selection, selectionArgs, sortOrder);
        }

        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
        {
            return Android.Provider.ContactsProvider.Insert(url, values);
        }

        public int Delete(Android.Net.Uri url, string where, string[] selectionArgs)
        {
            return Android.Provider.ContactsProvider.Delete(url, where, selectionArgs);
        }

        /// <summary>
        /// This does nothing in this stub; on Android it tells the content observers registered for
        /// the URI that its data changed.
        /// </summary>
        public void NotifyChange(Android.Net.Uri uri, Android.Database.ContentObserver observer)
        {
        }

        public Android.Content.Res.AssetFileDescriptor OpenAssetFileDescriptor(Android.Net.Uri uri, string mode)
        {
            return Android.Provider.ContactsProvider.OpenDisplayPhoto(uri);
        }
    }
}
