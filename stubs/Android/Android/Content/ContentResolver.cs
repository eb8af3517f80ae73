// Stand-in for the Android API: Android.Content.ContentResolver (only handed to Settings).
namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver()
        {
        }
    }
}
