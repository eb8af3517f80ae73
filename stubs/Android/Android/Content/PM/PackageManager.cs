// Stand-in for the Android API: Android.Content.PM.PackageManager, answering from the app's manifest.
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager()
        {
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo(new List<string>(DeviceHost.ManifestPermissions ?? new string[0]));
        }
    }
}
