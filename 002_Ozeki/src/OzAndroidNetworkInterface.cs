/*
 * Adapts Android network data to the framework's managed network interface model.
 * OzAndroidNetworkInterface wraps a Java.Net.NetworkInterface and holds MAC, speed and type values
 * that its creator sets; the MAC can instead be read from the Java interface on first use.
 * OzAndroidNetworkInterfaceManager, once installed by TakeOver, builds the interface list in two
 * passes. The first pass uses ConnectivityManager networks, which carry type, bandwidth,
 * connection state, gateways and DNS. The second uses the Java interface enumeration for any
 * interface name the first pass did not cover. Interfaces whose construction throws are left out
 * of the list.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System;
using System.Linq;
using Android.Net;
using System.Net.Sockets;
using System.Text;
using Java.Net;
using Java.Util;

namespace Ozeki
{
	namespace Droid
	{
		/// <summary>
		/// Only GetID, Name, Description and the fallback MAC read the wrapped Java interface;
		/// type, speed and connection state hold whatever the manager sets after construction.
		/// </summary>
		public class OzAndroidNetworkInterface : OzManagedNetworkInterface
		{
			Java.Net.NetworkInterface _nif;
			PhysicalAddress _physicalAddress;
			long _speed;
			NetworkInterfaceType _networkInterfaceType;

			public OzAndroidNetworkInterface(Java.Net.NetworkInterface nif)
			{
				_nif = nif;

				_networkInterfaceType = NetworkInterfaceType.Unknown;
				// Speed returns _speed itself, so this leaves the value at 0 until SetSpeed is
				// called.
				_speed = Speed;

				ConnectionStatus = ConnectionState.Unknown;

				// IPAddresses is created here only if the base has not already done so, so the
				// manager's address helpers can append to it.
				if (IPAddresses == null)
				{
					IPAddresses = new OzIPAddressManager();
				}
			}

			/// <summary>
			/// A MAC set here takes priority over the one the PhysicalAddress getter would read
			/// from the Java interface.
			/// </summary>
			public void SetMacAddress(PhysicalAddress address)
            {
				_physicalAddress = address;
            }

			public void SetSpeed(long speed)
            {
				_speed = speed;
            }

			public void SetType(NetworkInterfaceType type)
            {
				_networkInterfaceType = type;
            }

			/// <summary>
			/// IP properties and IPv4 statistics are not provided on this platform; callers receive
			/// null.
			/// </summary>
			public override IPInterfaceProperties GetIPProperties()
            {
				return null;
            }

			public override IPv4InterfaceStatistics GetIPv4Statistics()
            {
				return null;
            }

			protected override 

				string
				GetID()
			{
				// The Java interface index, as decimal text, serves as the ID.
				return _nif.Index.ToString();
			}

			public

				override

				string
				Name
			{
				get { return _nif.Name; }
			}

			public

				override

				string
				Description
			{
				get { return _nif.DisplayName; }
			}

			public

				override
				PhysicalAddress
				PhysicalAddress
			{
				get
				{
					// A cached or externally set address is returned without querying the Java
					// interface again.
					if (_physicalAddress is not null)
					{
						return _physicalAddress;
					}

					// Hardware address bytes are reformatted as hyphen-separated uppercase hex so
					// that PhysicalAddress.Parse accepts them; for example, bytes
					// 02,00,5E,10,00,01 become "02-00-5E-10-00-01".
					byte[] address = _nif.GetHardwareAddress();
					if (address is null) { return PhysicalAddress.None; } // something went very wrong

					var addressStr = new System.Text.StringBuilder(18);
					foreach (var addressByte in address)
					{
						if (addressStr.Length > 0) { addressStr.Append('-'); }
						addressStr.Append(addressByte.ToString("X2"));
					}

					// The parsed result is cached, so later reads skip the Java call.
					_physicalAddress = PhysicalAddress.Parse(addressStr.ToString());

					return _physicalAddress;
				}
			}

			public

				override

				long
				Speed
			{
				get { return _speed; }
			}

			public

				override

				NetworkInterfaceType
				NetworkInterfaceType
			{
				get { return _networkInterfaceType; }
			}
		}

		/// <summary>
		/// TakeOver replaces the shared OzNetworkInterfaceManager instance; the platform list is
		/// then served through GetPlatformSpecificInterfaceList.
		/// </summary>
		public

			class OzAndroidNetworkInterfaceManager : OzNetworkInterfaceManager
		{
			public

				static
				void TakeOver()
			{
				OzNetworkInterfaceManager.SetInstance(new OzAndroidNetworkInterfaceManager());
			}

			public

				override
				List<OzManagedNetworkInterface>
				GetPlatformSpecificInterfaceList()
			{
				return GetNetworkInterfaces();
			}

			/// <summary>
			/// Connectivity-based entries come first. Their names go to the second pass so that
			/// interfaces already described are skipped rather than duplicated. Example: if
			/// ConnectivityManager reports wlan0 and rmnet0, the second pass adds only the other
			/// interfaces, such as lo.
			/// </summary>
			private List<OzManagedNetworkInterface> GetNetworkInterfaces()
            {
				var fromNetworks = GetNetworkInterfaces_FromNetworks();
				var interfaceNames = fromNetworks.Select(x => x.Name).ToArray();
				var fromInterfaces = GetNetworkInterfaces_FromNetworkInterfaces(interfaceNames);

				var res = new List<OzManagedNetworkInterface>(fromNetworks.Count + fromInterfaces.Count);
				res.AddRange(fromNetworks);
				res.AddRange(fromInterfaces);

				return res;
            }

			private List<OzAndroidNetworkInterface> GetNetworkInterfaces_FromNetworks()
			{
				var res = new List<OzAndroidNetworkInterface>();
				// The connectivity service comes from the framework's stored Android context; a
				// network whose details cannot be built yields null and is skipped.
				var connectivityManager = (ConnectivityManager)OzFrameworkAndroid.AndroidExecutionContext.GetSystemService(Android.Content.Context.ConnectivityService);

				foreach (var network in connectivityManager.GetAllNetworks())
				{
					var nic = createManagedNetworkInterface(connectivityManager, network);
					if (nic != null)
                    {
						res.Add(nic);
					}
				}

				return res;
			}

			private List<OzAndroidNetworkInterface> GetNetworkInterfaces_FromNetworkInterfaces(string[] interfacesToSkip)
			{
				var res = new List<OzAndroidNetworkInterface>();
				var networkInterfaces = Java.Net.NetworkInterface.NetworkInterfaces;
				var networkInterfaceList = Java.Util.Collections.List(networkInterfaces);

				foreach (Java.Net.NetworkInterface networkInterface in networkInterfaceList)
				{
					// Contains on the string array is an exact, case-sensitive name match.
					if (interfacesToSkip.Contains(networkInterface.Name))
					{
						continue;
					}

					var nic = createManagedNetworkInterface(networkInterface);
					if (nic != null)
					{
						res.Add(nic);
					}
				}

				return res;
			}

			private OzAndroidNetworkInterface createManagedNetworkInterface(ConnectivityManager cm, Android.Net.Network network)
			{
				try
				{
					// Any exception in these lookups or in the setup steps below is caught, and
					// the network is then left out of the list.
					NetworkInfo networkInfo = cm.GetNetworkInfo(network);
					NetworkCapabilities networkCapabilities = cm.GetNetworkCapabilities(network);
					LinkProperties networkLinkProperties = cm.GetLinkProperties(network);

					// The Java interface is looked up by the link's interface name, so Name,
					// Description, ID and MAC describe the device the network runs over.
					OzAndroidNetworkInterface managedNetworkInterface = new OzAndroidNetworkInterface(Java.Net.NetworkInterface.GetByName(networkLinkProperties.InterfaceName));
					// The downstream bandwidth in Kbps is stored unchanged as the speed value.
					managedNetworkInterface.SetSpeed(networkCapabilities.LinkDownstreamBandwidthKbps);
					managedNetworkInterface.SetType(detectInterfaceType(networkInfo));
					setInterfaceConnectionStatus(managedNetworkInterface, networkInfo);
					addInet4AddressesToInterface(managedNetworkInterface, networkLinkProperties);
					addInet6AddressesToInterface(managedNetworkInterface, networkLinkProperties);

					return managedNetworkInterface;
				}
				catch (Exception)
				{
					return null;
				}
			}

			private OzAndroidNetworkInterface createManagedNetworkInterface(Java.Net.NetworkInterface networkInterface)
			{
				try
				{
					// Interfaces found only through Java enumeration get no speed, prefix, gateway
					// or DNS data, and their type is limited to Ppp, Loopback or Unknown.
					OzAndroidNetworkInterface managedNetworkInterface = new OzAndroidNetworkInterface(networkInterface);
					managedNetworkInterface.SetType(detectInterfaceType(networkInterface));
					setInterfaceConnectionStatus(managedNetworkInterface, networkInterface);
					addInetAddressesToInterface(managedNetworkInterface, networkInterface);

					return managedNetworkInterface;
				}
				catch (Exception)
				{
					return null;
				}
			}

			/// <summary>
			/// Maps the legacy connectivity type: every listed mobile variant becomes Ppp, VPN
			/// becomes Tunnel, and anything else becomes Unknown.
			/// </summary>
			private NetworkInterfaceType detectInterfaceType(NetworkInfo networkInfo)
			{
				switch (networkInfo.Type)
				{
					case ConnectivityType.Ethernet:
						return NetworkInterfaceType.Ethernet;
					case ConnectivityType.Wifi:
						return NetworkInterfaceType.Wireless80211;
					case ConnectivityType.Mobile:
					case ConnectivityType.MobileDun:
					case ConnectivityType.MobileHipri:
					case ConnectivityType.MobileMms:
					case ConnectivityType.MobileSupl:
						return NetworkInterfaceType.Ppp;
					case ConnectivityType.Vpn:
						return NetworkInterfaceType.Tunnel;
					default:
						return NetworkInterfaceType.Unknown;
				}
			}

			private NetworkInterfaceType detectInterfaceType(Java.Net.NetworkInterface networkInterface)
			{
				// Point-to-point is checked before loopback, so an interface that reports both is
				// classed as Ppp.
				if (networkInterface.IsPointToPoint)
				{
					return NetworkInterfaceType.Ppp;
				}
				else if (networkInterface.IsLoopback)
				{
					return NetworkInterfaceType.Loopback;
				}

				return NetworkInterfaceType.Unknown;
			}

			private void setInterfaceConnectionStatus(OzAndroidNetworkInterface managedNetworkInterface, NetworkInfo networkInfo)
			{
				// Only a positive result is written; otherwise the status stays at the Unknown
				// value set by the constructor.
				if (networkInfo.IsAvailable && networkInfo.IsConnectedOrConnecting)
				{
					managedNetworkInterface.ConnectionStatus = OzManagedNetworkInterface.ConnectionState.Connected;
				}
			}

			private void setInterfaceConnectionStatus(OzAndroidNetworkInterface managedNetworkInterface, Java.Net.NetworkInterface networkInterface)
			{
				// As with the NetworkInfo overload, a down interface keeps its Unknown status.
				if (networkInterface.IsUp)
				{
					managedNetworkInterface.ConnectionStatus = OzManagedNetworkInterface.ConnectionState.Connected;
				}
			}

			private void addInet4AddressesToInterface(OzAndroidNetworkInterface managedNetworkInterface, LinkProperties linkProps)
			{
				// Creates one managed address per IPv4 link address that is neither wildcard nor
				// link-local; each entry gets the same link-wide default gateway and DNS list.
				foreach (var addr in getLinkAddresses<Java.Net.Inet4Address>(linkProps))
				{
					var managedAddress = new OzIpAddressWithAdapter();
					managedAddress.Adapter = managedNetworkInterface;
					managedAddress.AddressFamily = AddressFamily.InterNetwork;
					managedAddress.IPAddress = addr.Address.HostAddress;
					// The subnet mask holds CIDR prefix text rather than a dotted mask; for
					// example, prefix 24 gives "/24".
					managedAddress.SubnetMask = "/" + addr.PrefixLength;
					managedAddress.DefaultGateway = getDefaultGateway<Java.Net.Inet4Address>(linkProps);
					managedAddress.DNSAddresses.Clear();
					managedAddress.DNSAddresses.AddRange(getDnsAddresses<Java.Net.Inet4Address>(linkProps));
					managedNetworkInterface.IPAddresses.Add(managedAddress);
				}
			}

			/// <summary>
			/// IPv6 counterpart of the IPv4 routine, with the same filtering and the same gateway
			/// and DNS handling.
			/// </summary>
			private void addInet6AddressesToInterface(OzAndroidNetworkInterface managedNetworkInterface, LinkProperties linkProps)
			{
				foreach (var addr in getLinkAddresses<Java.Net.Inet6Address>(linkProps))
				{
					var managedAddress = new OzIpAddressWithAdapter();
					managedAddress.Adapter = managedNetworkInterface;
					managedAddress.AddressFamily = AddressFamily.InterNetworkV6;
					managedAddress.IPAddress = addr.Address.HostAddress;
					managedAddress.SubnetMask = "/" + addr.PrefixLength;
					managedAddress.DefaultGateway = getDefaultGateway<Java.Net.Inet6Address>(linkProps);
					managedAddress.DNSAddresses.Clear();
					managedAddress.DNSAddresses.AddRange(getDnsAddresses<Java.Net.Inet6Address>(linkProps));
					managedNetworkInterface.IPAddresses.Add(managedAddress);
				}
			}

			private void addInetAddressesToInterface(OzAndroidNetworkInterface managedNetworkInterface, Java.Net.NetworkInterface networkInterface)
			{
				// Unlike the link-properties path, this keeps link-local addresses and sets no
				// mask, gateway or DNS.
				foreach (Java.Net.InetAddress address in Java.Util.Collections.List(networkInterface.InetAddresses))
				{
					if (address.IsAnyLocalAddress) // 0.0.0.0
					{
						continue;
					}

					addInetAddressToInterface(managedNetworkInterface, address);
				}
			}

			private void addInetAddressToInterface(OzAndroidNetworkInterface managedNetworkInterface, Java.Net.InetAddress inetAddress)
			{
				var managedAddress = new OzIpAddressWithAdapter();
				managedAddress.Adapter = managedNetworkInterface;
				managedAddress.AddressFamily = detectDotNetAddressFamily(inetAddress);
				managedAddress.IPAddress = inetAddress.HostAddress;
				managedNetworkInterface.IPAddresses.Add(managedAddress);
			}

			private Android.Net.LinkAddress[] getLinkAddresses<T>(LinkProperties linkProps)
				where T : Java.Net.InetAddress
			{
				// Keeps link addresses of the requested Java subtype T and drops wildcard and
				// link-local ones.
				return (
					from addr in linkProps.LinkAddresses
					where addr.Address is T
						&& !addr.Address.IsAnyLocalAddress
						&& !addr.Address.IsLinkLocalAddress
					select addr
				).ToArray();
			}

			private string getDefaultGateway<T>(LinkProperties linkProps)
				where T : Java.Net.InetAddress
			{
				// SingleOrDefault throws if more than one default route of family T exists; in
				// createManagedNetworkInterface that exception drops the whole network.
				var routeInfoGateway = (
					from routeInfo in linkProps.Routes
					where routeInfo.Gateway is T
						&& routeInfo.IsDefaultRoute
					select routeInfo
				).SingleOrDefault();
				if (routeInfoGateway is null)
				{
					// With no default route of this family, the gateway is an empty string, not
					// null.
					return "";
				}

				return routeInfoGateway.Gateway.HostAddress;
			}

			private string[] getDnsAddresses<T>(LinkProperties linkProps)
				where T : Java.Net.InetAddress
			{
				// Keeps only the DNS servers of family T, as host-address strings.
				return (
					from server in linkProps.DnsServers
					where server is T
					select server.HostAddress
				).ToArray();
			}

			/// <summary>
			/// Any InetAddress that is neither Inet4Address nor Inet6Address maps to
			/// AddressFamily.Unknown.
			/// </summary>
			private AddressFamily detectDotNetAddressFamily(Java.Net.InetAddress inetAddress)
			{
				if (inetAddress is Java.Net.Inet4Address)
				{
					return AddressFamily.InterNetwork;
				}

				if (inetAddress is Java.Net.Inet6Address)
				{
					return AddressFamily.InterNetworkV6;
				}

				return System.Net.Sockets.AddressFamily.Unknown;
			}

		}
	}
}
