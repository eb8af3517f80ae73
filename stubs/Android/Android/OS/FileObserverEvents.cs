// Stand-in for the Android API: Android.OS.FileObserverEvents.
using System;

namespace Android.OS
{
    [Flags]
    public enum FileObserverEvents
    {
        CloseWrite = 0x8,
        MovedFrom = 0x40,
        MovedTo = 0x80,
        Create = 0x100,
        Delete = 0x200,
        AllEvents = 0xFFF,
    }
}
