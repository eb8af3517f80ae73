/*
 * Creates TLS transports over TcpClient connections bound to local ports, and listens on ports
 * with TcpListener to pass accepted connections to a callback. Outgoing transports are
 * TLSTransportSSLStream instances carrying the factory's EnableServerNameValidation setting;
 * accepted ones are TLSTransportSSLStreamServer instances carrying Certificate and are handed on
 * only when Validate returns true. The usedPorts map reserves ports before binding and releases
 * them when binding fails, on Remove and on UnsubscribeListenPort.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Ozeki.Common;

namespace Ozeki.Network
{
	/// <summary>
	/// A <see cref="ITransportFactory"/> that creates <see cref="TLSTransport"/> objects.
	/// </summary>
	public class TLSTransportFactory : BaseTransportFactory
	{
		private readonly ConcurrentDictionary<int, Token> usedPorts;
		private ILog logger;
		/// <summary>
		/// Initializes a new instance of the <see cref="TLSTransportFactory"/> class.
		/// </summary>
		/// <param name="localAddress">Tls local address</param>
		/// <param name="portRangeMinimum">Tls local port range minimum</param>
		/// <param name="portRangeMaximum">Tls local port range maximum</param>
		public TLSTransportFactory(string localAddress, int portRangeMinimum, int portRangeMaximum)
			: base(localAddress, portRangeMinimum, portRangeMaximum)
		{
			// Server name validation defaults to on and is copied onto each outgoing transport at
			// creation, so later changes affect only transports created afterwards.
			EnableServerNameValidation = true;
			usedPorts = new ConcurrentDictionary<int, Token>();
			logger = LogManager.GetLogger("Network.TLS.TransportFactory");
			LogManager.LogWithCode(logger, 10100, localAddress);
		}

		/// <inheritdoc/>
		public override IEnumerable<int> ReservedPorts
		{
			get { return usedPorts.Keys; }
		}

		/// <inheritdoc/>
		public override TransportType TransportType
		{
			get { return TransportType.Tls; }
		}

		/// <inheritdoc/>
		public override ITransport CreateTransport(bool evenPort)
		{
			// Same bound as a range-based retry: twice the range size, minus one attempt from the
			// pre-decrement.
			int maxTry = (MaxPort - MinPort) * 2;
			int port = 0;

			while (--maxTry > 0)
			{
				// Records whether this pass added the port, so the catch removes only a
				// reservation it made itself.
				bool reserved = false;
				try
				{
					port = NextPort(evenPort);
					if (usedPorts.ContainsKey(port))
					{
						continue;
					}
					if (!usedPorts.TryAdd(port, new Token()))
					{
						continue;
					}
					reserved = true;
					var localEp = IPEndPointResolver.CreateIPEndPoint(LocalAddress, port);
					if (localEp == null)
					{
						LogManager.LogWithCode(logger, 10107, LocalAddress, port);
						return null;
					}
					// TcpClient binds to localEp here; a bind failure lands in the catch, which
					// releases the reservation, and the loop tries another port.
					var tlsTransport = new TLSTransportSSLStream(new TcpClient(localEp));
					tlsTransport.EnableServerNameValidation = EnableServerNameValidation;
					return tlsTransport;
				}
				catch (Exception e)
				{
					LogManager.LogWithCode(logger, 10106, port, e.Message);
					if (reserved)
					{
						Token tmp;
						usedPorts.TryRemove(port, out tmp);
					}
				}
			}
			LogManager.LogWithCode(logger, 10109, this.MinPort, this.MaxPort);
			return null;
		}

		/// <inheritdoc/>
		public override ITransport CreateTransport(int localPort)
		{
			if (usedPorts.ContainsKey(localPort))
			{
				return null;
			}
			if (!usedPorts.TryAdd(localPort, new Token()))
			{
				return null;
			}
			// An unresolvable local address releases the reservation before returning null.
			var localEp = IPEndPointResolver.CreateIPEndPoint(LocalAddress, localPort);
			if (localEp == null)
			{
				LogManager.LogWithCode(logger, 10107, LocalAddress, localPort);
				Token removed;
				usedPorts.TryRemove(localPort, out removed);
				return null;
			}
			TcpClient tcpClient;
			try
			{
				// TcpClient binds to localEp on construction; a bind failure releases the port and
				// yields null.
				tcpClient = new TcpClient(localEp);
			}
			catch (Exception e)
			{
				LogManager.LogWithCode(logger, 10106, localPort, e.Message);
				Token removed;
				usedPorts.TryRemove(localPort, out removed);
				return null;
			}
			var tlsTransport = new TLSTransportSSLStream(tcpClient);
			tlsTransport.EnableServerNameValidation = EnableServerNameValidation;
			return tlsTransport;
		}

		/// <inheritdoc/>
		public override bool ListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
		{
			try
			{
				if (usedPorts.ContainsKey(port))
				{
					return false;
				}
				// The token keeps the listener and callback so AcceptCompleted can build
				// transports and post the next accept.
				var listener = new TcpListener(IPEndPointResolver.CreateIPEndPoint(LocalAddress, port));
				listener.Start(50);
				
				var token = new Token(listener, callback);
				usedPorts.TryAdd(port, token);
				listener.BeginAcceptTcpClient(AcceptCompleted, token);
				
				LogManager.LogWithCode(logger, 10101, port);
			}
			catch (Exception e)
			{
				LogManager.LogWithCode(logger, 10102, port, e.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs once per accepted connection: wraps the client in a server-side TLS transport
		/// carrying the factory's Certificate, passes it to the callback only if Validate returns
		/// true, then posts the next BeginAcceptTcpClient.
		/// </summary>
		private void AcceptCompleted(IAsyncResult ar)
		{
			try
			{
				var token = (Token)ar.AsyncState;
				if (token != null && token.Callback != null)
				{
					var tlsTransport = new TLSTransportSSLStreamServer(token.TcpListener.EndAcceptTcpClient(ar));
					tlsTransport.Certificate = Certificate;
					// Exceptions from Validate or the callback are swallowed so the accept is
					// still posted again below.
					try
					{
						if (tlsTransport.Validate())
						{
							token.Callback(this, new GenericEventArgs<ITransport>(tlsTransport));
						}
					}
					catch (Exception)
					{
					}
				}
				// Once the listener is stopped, EndAcceptTcpClient or this call throws and the
				// outer catch ends the accept chain.
				token.TcpListener.BeginAcceptTcpClient(AcceptCompleted, token);
			}
			catch (Exception)
			{
			}
		}

		/// <inheritdoc/>
		public override UnsubscribePortResult UnsubscribeListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
		{
			try
			{
				if (!usedPorts.ContainsKey(port))
				{
					LogManager.LogWithCode(logger, 10104, port);
					return UnsubscribePortResult.NotContains;
				}
				Token token;
				if (usedPorts.TryRemove(port, out token))
				{
					// The entry is removed from usedPorts before stopping, so a later ListenPort on
					// the same port can succeed.
					token.TcpListener.Stop();
					LogManager.LogWithCode(logger, 10103, port);
				}
			}
			catch (Exception e)
			{
				LogManager.LogWithCode(logger, 10105, e.Message);
				return UnsubscribePortResult.Error;
			}
			return UnsubscribePortResult.Success;
		}

		/// <inheritdoc/>
		public override void Remove(ITransport transport)
		{
			// Closes whichever TLS transport type it is given, then frees its local port; other
			// transport types are not closed, but their port entry is still removed.
			var tlsTransport = transport as TLSTransportSSLStream;
			if (tlsTransport != null)
			{
				tlsTransport.Close();
			}
			else
			{
				var sTlsTransport = transport as TLSTransportSSLStreamServer;
				if (sTlsTransport != null)
				{
					sTlsTransport.Close();
				}
			}
			Token tmp;
			usedPorts.TryRemove(transport.LocalPort, out tmp);
		}

		/// <inheritdoc/>
		public override void Close()
		{
			// Closes the socket of each reserved entry, swallowing per-entry exceptions; entries
			// are left in usedPorts.
			foreach (var port in usedPorts)
			{
				try
				{
					port.Value.Socket.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Represents the <see cref="X509Certificate"/> used to authenticate TLS connections.
		/// </summary>
		public X509Certificate Certificate { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether server name validation is enabled.
		/// </summary>
		/// <value><c>true</c> if enable server name validation; otherwise, <c>false</c>.</value>
		public bool EnableServerNameValidation { get; set; }
	}
}
