// Stand-in for the Android API: Android.Content.PM.PackageInfoFlags.
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        Permissions = 0x1000,
    }
}
