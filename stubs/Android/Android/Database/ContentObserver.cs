// Stand-in for the Android API: Android.Database.ContentObserver, told of changes to content.
namespace Android.Database
{
    public abstract class ContentObserver : Java.Lang.Object
    {
    }
}
