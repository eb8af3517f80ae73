/*
 * Android network information provider; TakeOver installs it together with the Android interface
 * manager. PlatformSpecificDefaultIP picks one network and returns its first IPv4 address, falling
 * back to 127.0.0.1. PlatformSpecificAddressList enumerates Java network interfaces and collects
 * their usable IPv4 addresses.
 */
using Android.Net;
using Java.Net;
using Java.Util;
using Ozeki.Droid;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Ozeki
{
    namespace Droid
    {
		public class OzNetworkInfo_Android : OzNetworkInfo
        {
			public static void TakeOver()
			{
				SetInstance(new OzNetworkInfo_Android());
				OzAndroidNetworkInterfaceManager.TakeOver();
			}

			public override IPAddress PlatformSpecificDefaultIP()
			{
				var cm = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.App.Application.ConnectivityService);

				Android.Net.Network desiredNetwork = null;
				// API 23 and above use the active network; API 21 and 22 use the first network
				// whose link has an interface name; below 21 the first entry of the address list
				// is returned.
				if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
				{
					if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
					{
						desiredNetwork = cm.ActiveNetwork;
					}
					else
					{
						foreach (var nw in cm.GetAllNetworks())
						{
							var nwLinkProperties = cm.GetLinkProperties(nw);
							if (nwLinkProperties is null || string.IsNullOrEmpty(nwLinkProperties.InterfaceName))
                            {
								continue;
                            }

							desiredNetwork = nw;
							break; // just choose the first one
						}
					}

					if (desiredNetwork is null) { return IPAddress.Parse("127.0.0.1"); } // something went very, very wrong
					var linkProperties = cm.GetLinkProperties(desiredNetwork);
					if (linkProperties is null) { return IPAddress.Parse("127.0.0.1"); } // something went very, very wrong

					// Only IPv4 link addresses count, and the first with a host address is
					// returned; a link with only IPv6 addresses reaches the final fallback.
					foreach (var linkAddress in linkProperties.LinkAddresses)
					{
						if (linkAddress.Address is Java.Net.Inet4Address)
						{
							var addressStr = linkAddress.Address.HostAddress;
							if (linkAddress.Address.HostAddress != null)
							{
								return IPAddress.Parse(linkAddress.Address.HostAddress);
							}
						}
					}
				}
				else
				{
					// First throws if no usable IPv4 address was found.
					return PlatformSpecificAddressList().First();
                }

				// should not normally happen
				return IPAddress.Parse("127.0.0.1");
			}

			public override List<IPAddress> PlatformSpecificAddressList()
			{
				var res = new List<IPAddress>();
				var networkInterfaces = Java.Net.NetworkInterface.NetworkInterfaces;
				var networkInterfaceEnum = Java.Util.Collections.List(networkInterfaces);

				foreach (var ni in networkInterfaceEnum)
				{
					var javaNi = ni as Java.Net.NetworkInterface;
					if (!javaNi.IsUp || javaNi.IsLoopback) { continue; }

					foreach (var a in Java.Util.Collections.List(javaNi.InetAddresses))
					{
						var javaIpv4 = a as Java.Net.Inet4Address;

						if (javaIpv4 is null) { continue; }

						if (javaIpv4.IsLinkLocalAddress) { continue; }
						if (javaIpv4.IsMulticastAddress) { continue; }
						if (javaIpv4.IsLoopbackAddress) { continue; }

						var s = javaIpv4.HostAddress;
						if (string.IsNullOrEmpty(s)) { continue; }

						var dotNet = IPAddress.Parse(s);
						res.Add(dotNet);
					}
				}

				return res;
			}
		}
	}
}
