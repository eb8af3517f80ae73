using System;

namespace Ozeki.Common
{
    /// <summary>
    /// The operating system the library runs on.
    /// </summary>
    public static class CommonOS
    {
        public static OsType Os
        {
            get
            {
                if (OperatingSystem.IsWindows())
                    return OsType.Windows;
                if (OperatingSystem.IsAndroid())
                    return OsType.Android;
                return OsType.Unix;
            }
        }
    }
}
