using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Lists the machine's network interfaces. A platform installs its own with SetInstance.
    /// </summary>
    public abstract class OzNetworkInterfaceManager
    {
        public static OzNetworkInterfaceManager Instance { get; private set; }

        protected static void SetInstance(OzNetworkInterfaceManager instance)
        {
            Instance = instance;
        }

        public abstract List<OzManagedNetworkInterface> GetPlatformSpecificInterfaceList();

        public OzItemSelector<OzManagedNetworkInterface> Select()
        {
            return new OzItemSelector<OzManagedNetworkInterface>(GetPlatformSpecificInterfaceList());
        }
    }
}
