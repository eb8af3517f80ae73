// Stand-in for the Android API: Android.Content.Bind (BindService flags).
using System;

namespace Android.Content
{
    [Flags]
    public enum Bind
    {
        AutoCreate = 1,
    }
}
