using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Runs code that calls native codec libraries.
    /// </summary>
    internal static class NativeExceptions
    {
        /// <summary>
        /// Runs the action; a failure of a native library (a missing DLL or entry point, a bad
        /// image) is turned into a MediaException with the invalid native libraries code (10007).
        /// </summary>
        public static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is BadImageFormatException)
            {
                throw new Ozeki.Common.MediaException(10007, e.Message, e);
            }
        }
    }
}
