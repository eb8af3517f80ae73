using System;
using System.Runtime.InteropServices;

namespace Ozeki.Common
{
    /// <summary>
    /// The operating system calls that the tamper and debugger checks use. Window search and
    /// debug output reach user32/kernel32 on Windows and do nothing elsewhere. Strong-name
    /// verification does not exist on .NET 10 or Android, so every assembly is reported as not
    /// verified.
    /// </summary>
    internal static class VoIPNativeAPI
    {
        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Unicode)]
        private static extern IntPtr NativeFindWindow(string lpClassName, string lpWindowName);

        [DllImport("kernel32.dll", EntryPoint = "OutputDebugString", CharSet = CharSet.Unicode)]
        private static extern void NativeOutputDebugString(string lpOutputString);

        /// <summary>
        /// The handle of a top-level window with this class or title; IntPtr.Zero if there is none
        /// or the platform has no such windows.
        /// </summary>
        public static IntPtr FindWindow(string lpClassName, string lpWindowName)
        {
            if (!OperatingSystem.IsWindows())
                return IntPtr.Zero;
            return NativeFindWindow(lpClassName, lpWindowName);
        }

        public static void OutputDebugString(string lpOutputString)
        {
            if (OperatingSystem.IsWindows())
                NativeOutputDebugString(lpOutputString);
        }

        /// <summary>
        /// Always false with pfWasVerified false: the assembly is not verified.
        /// </summary>
        public static bool StrongNameSignatureVerificationEx(string wszFilePath, bool fForceVerification, out bool pfWasVerified)
        {
            pfWasVerified = false;
            return false;
        }
    }
}
