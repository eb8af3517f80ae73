// Stand-in for the Android API: Android.Content.ActivityFlags (intent flags).
using System;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
    }
}
