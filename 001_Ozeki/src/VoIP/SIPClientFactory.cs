/*
 * Builds a SIPUAC client for each phone line configuration. Create works on a copy of the
 * configuration and resolves its local address. It then registers a transport factory for that
 * address and transport type, and passes the account's SIP address and network info to the new
 * client. The local address comes from the configuration first, then from an address fixed through
 * SetFixLocalIP, and last from the local address facing the account's remote endpoint.
 */
using System.Collections.Concurrent;
using System.Net;

using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
	public class SIPClientFactory : ISIPClientFactory
	{
		private DependencyContainer _dependencyContainer;
		private TransportFactoryManager _tfManager;
		private string _fixLocalAddress;

		public SIPClientFactory(DependencyContainer container)
        {
            _dependencyContainer = container;
			_tfManager = container.Resolve<TransportFactoryManager>();
        }

		public SIPUAC Create(PhoneLineConfiguration config)
		{
			// Cloning keeps the LocalAddress written below out of the caller's configuration
			// object.
			config = config.Clone();

			var sipAccount = config.SIPAccount;
			TransportType transportType = config.TransportType;

			string localhost = DetectLocalAddress(config, sipAccount, transportType);
			config.LocalAddress = localhost;
			_tfManager.AddTransportFactory(localhost, config.TransportType);

			SIPAddress endpoint = SIPAccountRequestLineEx.AsSIPAddress(config.SIPAccount, transportType);

			var networkInfo = new SIPClientNetworkInfo(localhost, transportType);
			return new SIPUAC(new SIPUACInstanceInfo(endpoint), networkInfo, config, _dependencyContainer);
		}

		public void SetFixLocalIP(string localIP)
		{
			_fixLocalAddress = localIP;
		}

		private string DetectLocalAddress(PhoneLineConfiguration config, SIPAccount sipAccount, TransportType transportType)
		{
			if (!string.IsNullOrEmpty(config.LocalAddress))
			{
				return config.LocalAddress;
			}

			if (!string.IsNullOrEmpty(_fixLocalAddress))
			{
				return _fixLocalAddress;
			}

			// This endpoint is the outbound proxy when one is set, otherwise the domain server
			// host and port.
			IPEndPoint remoteConfig = sipAccount.GetRemoteEndPoint(transportType);
			if (remoteConfig == null)
			{
				return null;
			}

			return NetworkAddressHelper.GetLocalAddress(remoteConfig.Address.ToString(), remoteConfig.Port);
		}
	}
}
