using System;

namespace Ozeki
{
    /// <summary>
    /// Describes the device the program runs on. A platform installs its own with SetInstance.
    /// </summary>
    public abstract class OzDeviceDescriptionHelper
    {
        public static OzDeviceDescriptionHelper Instance { get; private set; }

        protected static void SetInstance(OzDeviceDescriptionHelper instance)
        {
            Instance = instance;
        }

        public abstract CPUPlatform CPUArchitecture { get; }
        public abstract OsType OsType { get; }
        public abstract string DeviceName();
        protected abstract string GetVersionName();
        public abstract string GetModelName();
        public abstract OzHardwareCategory GetDeviceType();
        protected abstract string GetSystemInfo();
        public abstract DateTime GetOsInstallationDate();
    }
}
