// Stand-in for the Android API: Android.Content.PM.PackageInfo.
using System.Collections.Generic;

namespace Android.Content.PM
{
    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(IList<string> requestedPermissions)
        {
            RequestedPermissions = requestedPermissions;
        }

        /// <summary>
        /// The permissions of the app's manifest (&lt;uses-permission&gt;).
        /// </summary>
        public IList<string> RequestedPermissions { get; }
    }
}
