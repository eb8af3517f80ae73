// Stand-in for the Android API: Android.Runtime.AndroidEnvironment; UnhandledExceptionRaiser is raised
// for an exception that escapes a callback on a looper.
using System;

namespace Android.Runtime
{
    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static void Raise(RaiseThrowableEventArgs e)
        {
            UnhandledExceptionRaiser?.Invoke(null, e);
        }
    }
}
