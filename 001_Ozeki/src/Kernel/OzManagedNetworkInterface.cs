/*
 * Adapts a platform network interface to .NET's NetworkInterface API. A subclass supplies the ID
 * and the hardware address, while the connection state set on the item decides the operational
 * status that callers see.
 */
using System.Net.NetworkInformation;

namespace Ozeki
{
    /// <summary>
    /// A network interface as the platform reports it, with its state and addresses.
    /// </summary>
    public abstract class OzManagedNetworkInterface : NetworkInterface
    {
        public enum ConnectionState
        {
            Unknown,
            Connected,
            Disconnected
        }

        public ConnectionState ConnectionStatus { get; set; }

        public OzIPAddressManager IPAddresses { get; set; }

        public abstract PhysicalAddress PhysicalAddress { get; }

        protected abstract string GetID();

        /// <summary>
        /// GetID is called again on each read; nothing caches it.
        /// </summary>
        public override string Id
        {
            get { return GetID(); }
        }

        public override PhysicalAddress GetPhysicalAddress()
        {
            return PhysicalAddress;
        }

        public override OperationalStatus OperationalStatus
        {
            // Only Connected maps to Up; Unknown and Disconnected both report Down.
            get { return ConnectionStatus == ConnectionState.Connected ? OperationalStatus.Up : OperationalStatus.Down; }
        }
    }
}
