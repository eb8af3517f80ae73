using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Checks for services that only Windows offers.
    /// </summary>
    public static class OzCommonWindows
    {
        public static bool IsRunningOnWindows()
        {
            return OperatingSystem.IsWindows();
        }
    }
}
