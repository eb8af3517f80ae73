// Stand-in for the Android API: Android.Media.AudioFlags, the flags of AudioAttributes.
using System;

namespace Android.Media
{
    [Flags]
    public enum AudioFlags
    {
        LowLatency = 0x100
    }
}
