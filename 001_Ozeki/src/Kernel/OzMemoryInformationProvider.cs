using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The machine's memory: its modules and its sizes in KiB. A platform installs its own with
    /// SetInstance.
    /// </summary>
    public abstract class OzMemoryInformationProvider : OzMemoryInformation
    {
        public static OzMemoryInformationProvider Instance { get; private set; }

        protected static void SetInstance(OzMemoryInformationProvider instance)
        {
            Instance = instance;
        }

        public string Name { get; protected set; }
        public List<ulong> Capacity { get; protected set; }
        public List<uint> Speed { get; protected set; }
        public int MemoryDevices { get; protected set; }
        public List<MemoryType> MemoryTypes { get; protected set; }
        public List<FormFactor> FormFactor { get; protected set; }
        public ulong TotalVisibleMemorySize { get; protected set; }

        public abstract ulong FreePhysicalMemory();
        public abstract ulong FreeVirtualMemory();
        protected abstract double GetCapacity();

        /// <summary>
        /// Bytes to MiB, counting a kilo as 1024 (Base2) or 1000 (Base10).
        /// </summary>
        protected static double Convert(ulong bytes, ConversionRatio ratio)
        {
            double kilo = ratio == ConversionRatio.Base2 ? 1024d : 1000d;
            return bytes / kilo / kilo;
        }
    }
}
