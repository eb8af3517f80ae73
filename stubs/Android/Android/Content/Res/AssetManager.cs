// Stand-in for the Android API: Android.Content.Res.AssetManager over the app's assets folder, which
// the Device copies to its assets folder.
using System.IO;
using System.Linq;
using Android.Runtime;

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        internal AssetManager()
        {
        }

        /// <summary>
        /// The names of the files and folders in an asset folder; empty if it does not exist.
        /// </summary>
        public string[] List(string path)
        {
            var dir = Path.Combine(DeviceHost.AssetDir, path);
            if (!Directory.Exists(dir))
                return new string[0];
            return Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(DeviceHost.AssetDir, fileName));
        }
    }
}
