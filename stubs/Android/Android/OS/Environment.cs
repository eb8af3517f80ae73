// Stand-in for the Android API: Android.OS.Environment; the external storage is the device's data folder.
using Android.Runtime;

namespace Android.OS
{
    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        public static string DirectoryDocuments => "Documents";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(DeviceHost.DataDir);

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(System.IO.Path.Combine(DeviceHost.DataDir, type));
        }
    }
}
