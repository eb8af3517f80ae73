// Stand-in for the Android API: Android.App.PendingIntentFlags.
using System;

namespace Android.App
{
    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
    }
}
