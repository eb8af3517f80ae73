using System;
using Ozeki.Common;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using Ozeki.Network;

namespace Ozeki.VoIP
{
	
	/// <summary>
    /// Transport Manager class. Use this to tell the local SIP endpoint to use a different protocol than the default UDP. 
    /// This class indirectly creates a server or listener to the selected protocol. As a result the SIP Endpoint starts 
    /// to listen on the default net interface using the desired port on the selected protocol for SIP signaling, with the 
    /// local port assigned by the SIP endpoint.
	/// </summary>
	public class TransportFactoryManager {

		#region Fields
		private ITransportFactoryContainer _transportFactoryContainer;
		private NatTransportContainer _natTransportContainer;

		private int _minPort;
		private int _maxPort;

		private object _lockObj;
		private IEnumerable<KeyValuePair<string, X509Certificate2>> _certificates;

		#endregion

		#region methods

		/// <summary>
		/// AddTransportFactory method instructs the SIPProfile to create new TransportFactories and 
		/// add it to itself. With the TransportType.Udp parameter it adds a TransportFactory and a 
		/// SharedTransportFactory. 
		/// </summary>
		/// <param name="localAddress">Local address of the TransportLayer.</param>
		/// <param name="transportType">Type of the transport.</param>
		/// <returns>True/false depending on success of adding transport factory</returns>
		public bool AddTransportFactory(string localAddress, TransportType transportType) {
			// UDP gets both an exclusive and a shared factory. The bitwise | makes sure both adds
			// run and reports success if either works.
			if (transportType == TransportType.Udp) {
				return AddTransportFactory(localAddress, transportType, TransportShareMode.Exclusive) 
                    | AddTransportFactory(localAddress, transportType, TransportShareMode.Shared);
			} else {
				// A UDP factory is added after every successful TCP or TLS add. The inner check
				// against Udp is always true in this branch.
				var succesfull = AddTransportFactory(localAddress, transportType, TransportShareMode.Exclusive);
				if (succesfull && transportType != TransportType.Udp) {
					AddTransportFactory(localAddress, TransportType.Udp);
				}
				return succesfull;
			}
		}
		
		/// <summary>
		/// AddTransportFactory method instructs the SIPProfile to create new TransportFactories and 
		/// add it to itself. With the TransportType.Udp parameter it adds a TransportFactory and a 
		/// SharedTransportFactory. 
		/// </summary>
		/// <param name="localAddress">Local address of the TransportLayer.</param>
		/// <param name="transportType">Type of the transport.</param>
		/// <param name="mode">Mode of the factory.</param>
		/// <returns>True/false depending on success of adding transport factory</returns>
		public bool AddTransportFactory(string localAddress, TransportType transportType, TransportShareMode mode) {
			lock (_lockObj) {
				// Null means a factory for this address, type and mode already exists, and the
				// caller gets false.
				var transportFactory = CreateTransportFactory(localAddress, transportType, mode);
				if (transportFactory == null) {
					return false;
				}
				return _transportFactoryContainer.TryAddFactory(transportFactory, mode);
			}
		}

		private ITransportFactory CreateTransportFactory(string localAddress, TransportType transportType, TransportShareMode mode)
		{
			ITransportFactory transportFactory = null;
			if (_transportFactoryContainer.ContainsFactory(localAddress, transportType, mode)) {
				return null;
			}
			switch (transportType) {
			case TransportType.Udp:
				if (mode == TransportShareMode.Exclusive) {
					transportFactory = new UDPRealTransportFactory(localAddress, _minPort, _maxPort);
				} else if (mode == TransportShareMode.Shared) {
					transportFactory = new UDPProxyTransportFactory(localAddress, _minPort, _maxPort);
				}
				break;
			case TransportType.Tcp:
				if (mode == TransportShareMode.Exclusive) {
					transportFactory = new TCPTransportFactory(localAddress, _minPort, _maxPort);
				} else if (mode == TransportShareMode.Shared) {
					transportFactory = new DotNetTcpClientFactory(localAddress, _minPort, _maxPort);
				}
				break;
			case TransportType.Tls:
				// TLS ignores the share mode, and its certificate is taken from Certificates as
				// they are at creation time. It may be null if none are set.
				transportFactory = new TLSTransportFactory(localAddress, _minPort, _maxPort) {Certificate = GetCertificate(localAddress), EnableServerNameValidation = _serverNameValidation};
				break;
			}
			// An unhandled type, or a TCP/UDP mode other than Exclusive or Shared, throws instead
			// of returning false.
			if (transportFactory == null) {
				throw new Exception("Cannot create transport factory: " + transportType.ToString());
			}
			// Only UDP factories get the NAT wrapper. Every factory ends up wrapped in
			// ProtectedTransportFactory, which the Certificates setter and
			// EnableServerNameValidation rely on when they cast.
			if (transportType == TransportType.Udp) {
				transportFactory = new NatTransportFactory(transportFactory, _natTransportContainer);
			}
			transportFactory = new ProtectedTransportFactory(transportFactory, transportType);
			return transportFactory;
		}

		/// <summary>
		/// Creates the manager with the given local port range and adds a UDP transport factory
		/// on the loopback address.
		/// </summary>
		/// <param name="container">Dependany container of the manager.</param>
		/// <param name="minPort">Minimum port of SIP transport.</param>
		/// <param name="maxPort">Maximum port of SIP transport.</param>
		public TransportFactoryManager(DependencyContainer container, int minPort, int maxPort) {
			_lockObj = new object();
			// Set before the first add. The field initializer also sets it to true.
			_serverNameValidation = true;
			_transportFactoryContainer = container.Resolve<ITransportFactoryContainer>();
			_natTransportContainer = container.Resolve<NatTransportContainer>();
			_minPort = minPort;
			_maxPort = maxPort;
			AddTransportFactory("127.0.0.1", TransportType.Udp);
		}

		/// <summary>
		/// This property stores the certificates used by the TLS transports, keyed by local address.
		/// </summary>
		public IEnumerable<KeyValuePair<string, X509Certificate2>> Certificates {
			get { return _certificates; }
			// Setting this pushes the certificate and the current validation flag onto existing
			// TLS factories. This runs without taking _lockObj.
			set {
				_certificates = value;
				var tlsTransportFactories = _transportFactoryContainer.TryGetFactories(TransportType.Tls);
				foreach (ProtectedTransportFactory transportFactory in tlsTransportFactories) {
					var realTransportFactory = (TLSTransportFactory) transportFactory.RealTransportFactory;
					var cert = GetCertificate(realTransportFactory.LocalAddress);
					realTransportFactory.Certificate = cert;
					realTransportFactory.EnableServerNameValidation = _serverNameValidation;
				}
			}
		}

		/// <summary>
		/// An exact match on the address wins. Otherwise the entry with a null key acts as the
		/// default, and with neither it returns null.
		/// </summary>
		private X509Certificate GetCertificate(string localAddress) {
			if (Certificates == null) {
				 return null;
			}
			var x509Certificate2 = Certificates
				.Where(c => c.Key == localAddress)
				.Select(c => c.Value)
				.FirstOrDefault();
			if (x509Certificate2 != null) { 
				return x509Certificate2;
			}
			return Certificates
				.Where(c => c.Key == null)
				.Select(c => c.Value)
				.FirstOrDefault();
		}

		/// <summary>
		/// For the TransportFactories of this TransportFactoryManager, it set the local ports range.
		/// </summary>
		/// <param name="min">Minimum local port to be used by the factories</param>
		/// <param name="max">Maximum local port to be used by the factories</param>
		public void SetPortRange(int min, int max) {
			lock (_lockObj) {
				_minPort = min;
				_maxPort = max;
				// Existing factories get the new range too, not only the ones made later.
				foreach (ITransportFactory factory in _transportFactoryContainer.GetAll()) {
					factory.MinPort = min;
					factory.MaxPort = max;
				}
			}
		}

		private bool _serverNameValidation = true;

		/// <summary>
		/// Enables or disables server name validation for TLS/SIPS protocol.
		/// </summary>
		/// <param name="validate">Indicates if validation have to be enabled or not.</param>
		public void EnableServerNameValidation(bool validate) {
			lock (_lockObj) {
				// Any failure while updating factories, such as a cast, is swallowed. The flag is
				// still stored and applies to factories created later.
				try {
					_serverNameValidation = validate;
					var transportFactories = _transportFactoryContainer.TryGetFactories(TransportType.Tls);
					foreach (ProtectedTransportFactory transportFactory in transportFactories) {
						((TLSTransportFactory)(transportFactory.RealTransportFactory)).EnableServerNameValidation = validate;
					}
				}
				catch (Exception) {
				}
			}
		}

		/// <summary>
		/// Resets the TransportFactoryManager to its default parameters. This methods clears all transport factories that are 
		/// added to the SipEndpoint. After this method, a UDP factory will be added to the SipEndpoint, 
		/// so it can be used right away.
		/// </summary>
		public void Reinitialize(int minPort, int maxPort) {
			lock (_lockObj) {
				_minPort = minPort;
				_maxPort = maxPort;

				// Reset drops every factory, so existing TCP and TLS listeners are lost. Only the
				// loopback UDP pair is added back.
				_transportFactoryContainer.Reset();
				AddTransportFactory("127.0.0.1", TransportType.Udp);
			}
		}
		#endregion
	}
}
