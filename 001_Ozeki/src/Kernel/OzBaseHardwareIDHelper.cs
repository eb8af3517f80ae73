namespace Ozeki
{
    /// <summary>
    /// The hardware IDs of the machine, one per kind of hardware. A platform installs its helper
    /// with SetInstance, which lets the helper choose its ID sources in Init.
    /// </summary>
    public abstract class OzBaseHardwareIDHelper
    {
        public static OzBaseHardwareIDHelper Instance { get; private set; }

        public OzHardwareID HardwareIDCPU { get; protected set; }
        public OzHardwareID HardwareIDMassStorage { get; protected set; }
        public OzHardwareID HardwareIDNetwork { get; protected set; }
        public OzHardwareID IMEI { get; protected set; }

        protected abstract void Init();

        protected static void SetInstance(OzBaseHardwareIDHelper instance)
        {
            instance.Init();
            Instance = instance;
        }
    }
}
