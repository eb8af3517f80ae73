/*
 * Creates TCP transports bound to local ports, either a port drawn from the base class's range or
 * a given port, and listens on ports to hand each accepted connection to a callback as an
 * already-connected TCPTransport. The usedPorts map reserves the ports this factory uses, holding
 * an empty Token for bound client sockets and a Token with the listening socket, callback and
 * accept args for listeners. A port is reserved before binding, and the reservation is dropped
 * when binding fails, on Remove, or on UnsubscribeListenPort.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Ozeki.Common;

namespace Ozeki.Network
{
	/// <summary>
	/// A <see cref="ITransportFactory"/> that creates <see cref="TCPTransport"/> objects.
	/// </summary>
	public class TCPTransportFactory : BaseTransportFactory
	{
		private ILog logger;
		/// <summary>
		/// Maps each reserved port to its Token; ReservedPorts exposes the keys.
		/// </summary>
		private readonly ConcurrentDictionary<int, Token> usedPorts;

		/// <summary>
		/// Initializes a new instance of the <see cref="TCPTransportFactory"/> class.
		/// </summary>
		/// <param name="localAddress">Local address.</param>
		/// <param name="portRangeMinimum">Port range minimum.</param>
		/// <param name="portRangeMaximum">Port range maximum.</param>
		public TCPTransportFactory(string localAddress, int portRangeMinimum, int portRangeMaximum)
			: base(localAddress, portRangeMinimum, portRangeMaximum)
		{
			usedPorts = new ConcurrentDictionary<int, Token>();
			logger = LogManager.GetLogger("Network.TCP.TransportFactory");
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
			get { return TransportType.Tcp; }
		}

		/// <inheritdoc/>
		public override ITransport CreateTransport(bool evenPort)
		{
			var socket = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			
			
			// Tries up to twice the range size, e.g. MinPort 5000 and MaxPort 5010 give maxTry 20,
			// and the pre-decrement allows 19 attempts before logging and returning null.
			int maxTry = (MaxPort - MinPort) * 2;
			int port = 0;
			while (--maxTry > 0)
			{
				try 
				{
					port = NextPort(evenPort);
					if (usedPorts.ContainsKey(port))
					{
						continue;
					}
					// The ContainsKey check skips known ports cheaply; TryAdd is the actual
					// reservation and loses to a concurrent caller reserving the same port.
					if (!usedPorts.TryAdd(port, new Token()))
					{
						continue;
					}
					var localEp = IPEndPointResolver.CreateIPEndPoint(LocalAddress, port);
					if (localEp == null)
					{
						LogManager.LogWithCode(logger, 10107, LocalAddress, port);
						return null;
					}
					socket.Bind(localEp);

					// The transport is returned bound but unconnected; the caller connects it
					// later through Connect.
					return new TCPTransport(socket, SocketAsyncEventArgsPool, BufferManager);
				}
				catch (Exception e)
				{
					Token tmp;
					// A failed bind releases the reservation so the port can be drawn again on a
					// later pass.
					usedPorts.TryRemove(port, out tmp);
					LogManager.LogWithCode(logger, 10106, port, e.Message);
				}
			}
			LogManager.LogWithCode(logger, 10109, this.MinPort, this.MaxPort);
			return null;
		}

		/// <inheritdoc/>
		public override ITransport CreateTransport(int localPort)
		{
			// A port already reserved, by a transport or a listener, is refused with null.
			if (usedPorts.ContainsKey(localPort))
			{
				return null;
			}
			if (!usedPorts.TryAdd(localPort, new Token()))
			{
				return null;
			}
			var socket = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			var localEp = IPEndPointResolver.CreateIPEndPoint(LocalAddress, localPort);
			if (localEp == null)
			{
				LogManager.LogWithCode(logger, 10107, LocalAddress, localPort);
				return null;
			}
			try
			{
				socket.Bind(localEp);
			}
			catch (Exception e)
			{
				Token tmp;
				usedPorts.TryRemove(localPort, out tmp);
				LogManager.LogWithCode(logger, 10106, localPort, e.Message);
				return null;
			}
			return new TCPTransport(socket, SocketAsyncEventArgsPool, BufferManager);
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
				var socket = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				var localEp = IPEndPointResolver.CreateIPEndPoint(LocalAddress, port);
				socket.Bind(localEp);
				socket.Listen(50);
				SocketAsyncEventArgs e = SocketAsyncEventArgsPool.AcquireReusable();
				var portSocket = new Token(socket, callback, e);
				e.Completed += Operation_Completed;
				e.UserToken = portSocket;
				
				// Accepting starts only if this call reserved the port; if another caller added it
				// first, the method still logs and returns true.
				if (usedPorts.TryAdd(port, new Token(socket, callback, e)))
				{
					// A synchronous AcceptAsync completion (false return) is handled inline, so
					// that connection is delivered too.
					if (!socket.AcceptAsync(e))
					{
						AcceptOperation(e);
					}
				}
				
				LogManager.LogWithCode(logger, 10101, port);
			}
			catch (Exception e)
			{
				LogManager.LogWithCode(logger, 10102, port, e.Message);
				return false;
			}
			return true;
		}

	    private void Operation_Completed(object sender, SocketAsyncEventArgs e)
	    {
	        if (e.LastOperation == SocketAsyncOperation.Accept)
	        {
	            AcceptOperation(e);
	        }
	        else
	        {
	            logger.Log(LogLevel.Info, 0, string.Format("TCPTransportFactory OperationCompleted {0}", e.LastOperation));
	        }
	    }


	    /// <summary>
	    /// Hands each accepted socket to the callback as an already-connected TCPTransport, then
	    /// posts the next accept; the loop continues while AcceptAsync completes synchronously, and
	    /// a pending accept comes back here through Operation_Completed.
	    /// </summary>
	    private void AcceptOperation(SocketAsyncEventArgs e)
		{
			var portSocket = e.UserToken as Token;
			do
			{
				var tcpSocket = e.AcceptSocket;
				if (portSocket.Callback != null)
				{
					var tcpTransport = new TCPTransport(tcpSocket, SocketAsyncEventArgsPool, BufferManager, true);
					portSocket.Callback(this, new GenericEventArgs<ITransport>(tcpTransport));
				}
				// Clearing AcceptSocket lets the next AcceptAsync create a new socket instead of
				// reusing the one just handed out.
				e.AcceptSocket = null;
			} while (!portSocket.Socket.AcceptAsync(e));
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
					// The handler is detached before the args go back to the pool so a reused
					// instance does not report into this factory; closing the listening socket
					// stops accepting.
					token.SocketAsyncEventArgs.Completed -= Operation_Completed;
					if (!SocketAsyncEventArgsPool.ReleaseReusable(token.SocketAsyncEventArgs))
					{
						token.SocketAsyncEventArgs.Dispose();
					}
					token.Socket.Close();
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
			var tcpTransport = transport as TCPTransport;
			if (tcpTransport != null)
			{
				tcpTransport.Close();
				Token tmp;
				// Frees the transport's local port for reuse after closing it.
				usedPorts.TryRemove(tcpTransport.LocalPort, out tmp);
			}
		}

		/// <inheritdoc/>
		public override void Close()
		{
			// Closes the socket of each reserved entry; an exception on one entry is swallowed so
			// the rest are still closed. Entries stay in usedPorts.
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
	}
}
