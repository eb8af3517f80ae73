// Stand-in for the Android API: AndroidX.Core.Content.PermissionChecker.
using Android.Content;
using Android.Runtime;

namespace AndroidX.Core.Content
{
    public static class PermissionChecker
    {
        public const int PermissionGranted = 0;
        public const int PermissionDenied = -1;

        public static int CheckSelfPermission(Context context, string permission)
        {
            return DeviceHost.IsGranted(permission) ? PermissionGranted : PermissionDenied;
        }
    }
}
