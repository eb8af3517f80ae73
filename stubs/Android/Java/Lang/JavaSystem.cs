// Stand-in for the Android API: Java.Lang.JavaSystem (java.lang.System).
using System;
using System.Runtime.InteropServices;

namespace Java.Lang
{
    public static class JavaSystem
    {
        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Knows "os.arch" (the machine's architecture in Java's spelling); other names give null.
        /// </summary>
        public static string GetProperty(string name)
        {
            if (name != "os.arch")
                return null;

            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.X64: return "x86_64";
                case Architecture.X86: return "i686";
                case Architecture.Arm64: return "aarch64";
                case Architecture.Arm: return "armv7l";
                default: return RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant();
            }
        }
    }
}
