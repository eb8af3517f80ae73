// Stand-in for the Android API: Android.Manifest (permission names).
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ForegroundService = "android.permission.FOREGROUND_SERVICE";
        }
    }
}
