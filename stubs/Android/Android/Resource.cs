// Stand-in for the Android API: Android.Resource, the framework's resource ids.
namespace Android
{
    public static class Resource
    {
        public static class Drawable
        {
            public const int StatSysDownload = 0x01080081;
            public const int StatSysDownloadDone = 0x01080082;
            public const int StatSysWarning = 0x0108008a;
        }
    }
}
