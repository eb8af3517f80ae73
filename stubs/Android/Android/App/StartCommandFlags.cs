// Stand-in for the Android API: Android.App.StartCommandFlags (the phone passes none).
using System;

namespace Android.App
{
    [Flags]
    public enum StartCommandFlags
    {
    }
}
