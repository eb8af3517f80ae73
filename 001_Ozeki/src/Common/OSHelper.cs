/*
 * The static constructor works out once whether the process runs on one of three fixed platform
 * codes, and IsLinux exposes the answer.
 */
using System;

namespace Ozeki.Common
{
    public static class OSHelper
    {
        static OSHelper()
        {
            CheckIsLinux();
        }

        public static Boolean IsLinux { get; private set; }

        private static void CheckIsLinux()
        {
            var p = (int)Environment.OSVersion.Platform;
            IsLinux = (p == 4) || (p == 6) || (p == 128);
        }
    }
}
