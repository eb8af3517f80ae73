using System.Collections.Generic;
using System.IO;

namespace Ozeki
{
    /// <summary>
    /// The machine's drives. A platform installs its own with SetInstance.
    /// </summary>
    public abstract class OzHDDInformationProvider
    {
        public static OzHDDInformationProvider Instance { get; private set; }

        protected static void SetInstance(OzHDDInformationProvider instance)
        {
            Instance = instance;
        }

        public abstract List<DriveInfo> GetDriveInfos();
        public abstract string Name(int index);
        public abstract void Stop();
    }
}
