// Stand-in for the Android API: Android.App.DownloadManager; a completed download is printed.
using System;
using Android.Content;

namespace Android.App
{
    public class DownloadManager : Java.Lang.Object
    {
        static long _lastId;

        DownloadManager()
        {
        }

        public static DownloadManager FromContext(Context context)
        {
            return new DownloadManager();
        }

        /// <summary>
        /// Adds the file to the phone's downloads and returns its id.
        /// </summary>
        public long AddCompletedDownload(string title, string description, bool isMediaScannerScannable, string mimeType, string path, long length, bool showNotification)
        {
            Console.WriteLine($"Download: {title} | {description} | {path} ({length} bytes, {mimeType})");
            return System.Threading.Interlocked.Increment(ref _lastId);
        }
    }
}
