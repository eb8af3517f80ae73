/*
 * Wraps one stream socket to send packets and deliver received byte chunks as events, using pooled
 * SocketAsyncEventArgs and pooled receive buffers. A transport built on an accepted,
 * already-connected socket starts receiving in the constructor; an unconnected one starts its
 * receive loop in Connect. One receive args instance is reused: each completion copies the bytes
 * out, reposts ReceiveAsync and raises PacketReceived, or stores the packet in a bag until a
 * handler attaches. Each Send takes its own args, records it in usedSocketEventArgs and returns it
 * to the pool when the send completes. Close tears down the socket and the tracked args.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ozeki.Common;
using Object = System.Object;

namespace Ozeki.Network
{
	/// <summary>
	/// Represents a TCP transport. Responsible for sending and receiving TCP packages.
	/// </summary>
	public class TCPTransport : ITransport
	{		private ILog logger;
		private readonly SocketAsyncBufferPool bufferManager;
		private readonly AutoResetEvent connectReset;
		private SocketAsyncEventArgs receiveSocketAsyncEventArgs;
		private readonly Socket socket;
		private readonly ObjectPool<SocketAsyncEventArgs> socketEventArgsPool;
		/// <summary>
		/// Set to 1 by the first Close through Interlocked.Exchange; ReceiveOperation checks it so
		/// no further receive is posted after teardown.
		/// </summary>
		private int closed;
		/// <summary>
		/// Holds packets that arrive while no PacketReceived handler is attached; the first
		/// subscriber gets them replayed.
		/// </summary>
		private ConcurrentBag<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> receivedPackets;

		/// <summary>
		/// Tracks args currently lent out, meaning sends in flight and the receive args set up by
		/// Connect, so Close can dispose the ones still outstanding; only the keys matter.
		/// </summary>
		private readonly ConcurrentDictionaryEx<SocketAsyncEventArgs, Object> usedSocketEventArgs;
		
		public void SetSendbufferSize(int bufferSize)
		{
			socket.SendBufferSize = bufferSize;
		}

		/// <summary>
		/// Initializes a new transport for sending and receiving TCP packages.
		/// </summary>
		public TCPTransport(Socket socket, 
			ObjectPool<SocketAsyncEventArgs> socketEventArgsPool,
			SocketAsyncBufferPool bufferManager, bool connected = false)
		{
			usedSocketEventArgs = new ConcurrentDictionaryEx<SocketAsyncEventArgs, Object>();
			var localEndpoint = (IPEndPoint) socket.LocalEndPoint;
			this.LocalAddress = localEndpoint.Address.ToString();
			this.LocalPort = localEndpoint.Port;
			this.socket = socket;
			this.IsConnected = connected;
			this.socketEventArgsPool = socketEventArgsPool;
			this.bufferManager = bufferManager;
			this.receivedPackets =
				new ConcurrentBag<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>>();
			this.connectReset = new AutoResetEvent(false);
			logger = LogManager.GetLogger("Network.TCP.Transport." + localEndpoint.ToString().Replace('.', '_') );
			LogManager.LogWithCode(logger, 10000, "TCP");
			// An accepted socket is already connected, so the receive loop starts here with pooled
			// args and a buffer from the shared pool.
			if (connected)
			{
				this.receiveSocketAsyncEventArgs = socketEventArgsPool.AcquireReusable();
				this.bufferManager.SetBuffer(this.receiveSocketAsyncEventArgs);
				this.receiveSocketAsyncEventArgs.Completed += Socket_OperationCompleted;
				var remoteEndpoint = (IPEndPoint) socket.RemoteEndPoint;
				this.RemoteAddress = remoteEndpoint.Address.ToString();
				this.RemotePort = remoteEndpoint.Port;
				LogManager.LogWithCode(logger, 10001, this.RemoteAddress, this.RemotePort);
				// ReceiveAsync returning false means the receive completed synchronously and
				// Completed will not fire, so it is processed directly; otherwise the data comes
				// through Socket_OperationCompleted.
				if (!socket.ReceiveAsync(this.receiveSocketAsyncEventArgs))
				{
					ReceiveOperation(this.receiveSocketAsyncEventArgs);
				}
			}
		}
		
		#region [ Implementation of ITransport ]

		/// <inheritdoc/>
		public TransportShareMode ShareMode
		{
			get { return TransportShareMode.Exclusive; }
		}

		/// <inheritdoc/>
		public void Send(IPacket packet, IPEndPoint remoteEP = null)
		{
			try
			{
				// Each send takes its own args from the pool, so several sends can be outstanding
				// at once; SendOperation unhooks, clears and returns it when the send completes.
				SocketAsyncEventArgs e = socketEventArgsPool.AcquireReusable();
				this.usedSocketEventArgs.TryAdd(e, null);
				e.Completed += Socket_OperationCompleted;
				byte[] data = packet.Bytes;
				e.SetBuffer(data, 0, data.Length);
				// A false return means the send already completed and Completed will not fire, so
				// completion is handled inline to release the args.
				if (!socket.SendAsync(e))
				{
					Socket_OperationCompleted(socket, e);
				}
				if (Logger.Opened && LoggerEx.NetworkTraceLevelEnabled())
				{
					LogManager.LogWithCode(logger, 10008, Convert.ToBase64String(data));
				}
			}
			catch (Exception)
			{
				// Transport closed
			}
		}

		/// <inheritdoc/>
		public bool Connect(string remoteEndPoint, int remotePort)
		{
			this.RemoteAddress = remoteEndPoint;
			this.RemotePort = remotePort;
			try
			{
				IPEndPoint remoteEp = IPEndPointResolver.CreateIPEndPoint(remoteEndPoint, remotePort);
				if (remoteEp == null)
				{
					LogManager.LogWithCode(logger, 10003, remoteEndPoint, remotePort);
					return false;
				}
				// The first Connect on an unconnected transport has no receive args yet; they are
				// acquired here so the release step below always has an instance to free.
				if (receiveSocketAsyncEventArgs == null)
				{
					receiveSocketAsyncEventArgs = socketEventArgsPool.AcquireReusable();
					this.usedSocketEventArgs.TryAdd(receiveSocketAsyncEventArgs, null);
					bufferManager.SetBuffer(receiveSocketAsyncEventArgs);
					receiveSocketAsyncEventArgs.Completed += Socket_OperationCompleted;
				}
				if (socket.Connected)
				{
					// Reconnecting to the endpoint already in use reports success without doing
					// anything; any other endpoint is disconnected first with reuse allowed so the
					// same socket can connect again.
					if (socket.RemoteEndPoint.Equals(remoteEp))
					{
						return true;
					}
					receiveSocketAsyncEventArgs.Completed -= Socket_OperationCompleted;
					socket.Disconnect(true);
				}
				socket.Connect(remoteEp);

				// The prepared receive args are released and replaced with a fresh pooled instance
				// and buffer before the receive loop starts on the new connection; a connect
				// failure lands in the catch and clears IsConnected.
				receiveSocketAsyncEventArgs.Completed -= Socket_OperationCompleted;
				bufferManager.FreeBuffer(receiveSocketAsyncEventArgs);
				usedSocketEventArgs.TryRemove(receiveSocketAsyncEventArgs);
				if (!socketEventArgsPool.ReleaseReusable(receiveSocketAsyncEventArgs))
				{
					receiveSocketAsyncEventArgs.Dispose();
				}
				receiveSocketAsyncEventArgs = socketEventArgsPool.AcquireReusable();
				this.usedSocketEventArgs.TryAdd(receiveSocketAsyncEventArgs, null);
				bufferManager.SetBuffer(receiveSocketAsyncEventArgs);
				receiveSocketAsyncEventArgs.Completed += Socket_OperationCompleted;
				if (!socket.ReceiveAsync(receiveSocketAsyncEventArgs))
				{
					ReceiveOperation(receiveSocketAsyncEventArgs);
				}
				IsConnected = true;
				LogManager.LogWithCode(logger, 10001, remoteEndPoint, remotePort);
				return true;
			}
			catch (Exception e)
			{
				LogManager.LogWithCode(logger, 10002, remoteEndPoint, remotePort, e.Message);
				IsConnected = false;
				return false;
			}
		}
		/// <inheritdoc/>
		public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketReceived
		{
			add
			{
				// A handler is attached only while none is present, so later additions are ignored
				// until it is removed; attaching replays each buffered packet to it and then swaps
				// in an empty bag.
				if (packetReceived == null)
				{
					packetReceived += value;
					var bag = receivedPackets;
					foreach (var packet in bag)
					{
						if (packetReceived != null)
						{
							packetReceived(this, packet);
						}
					}
					receivedPackets = new ConcurrentBag<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>>();
				}
			}
			remove
			{
				packetReceived -= value;
			}
		}

		/// <inheritdoc/>
		public TransportType Protocol
		{
			get { return TransportType.Tcp; }
		}

		/// <inheritdoc/>
		public string RemoteAddress
		{
			get;
			private set;
		}

		/// <inheritdoc/>
		public string LocalAddress
		{
			get;
			private set;
		}

		/// <inheritdoc/>
		public int LocalPort
		{
			get;
			private set;
		}

		/// <inheritdoc/>
		public int RemotePort
		{
			get;
			private set;
		}

		/// <inheritdoc/>
		public bool IsConnected { get; private set; }
		#endregion

		/// <summary>
		/// Represents a <see cref="T:OzTuple{IPEndPoint, byte[]}"/> packet <see cref="EventHandler"/>.
		/// </summary>
		public EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketHandler { get; set; }
		private event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> packetReceived;
		/// <inheritdoc/>
		public event EventHandler<EventArgs> Closed;
		
		/// <summary>
		/// Single Completed handler for all args this transport hooks, dispatching on the operation
		/// that finished; other operation kinds are ignored.
		/// </summary>
		private void Socket_OperationCompleted(object sender, SocketAsyncEventArgs e)
		{
			switch (e.LastOperation)
			{
				case SocketAsyncOperation.Receive:
					ReceiveOperation(e);
					break;
				case SocketAsyncOperation.Send:
					SendOperation(e);
					break;
				case SocketAsyncOperation.Disconnect:
					DisconnectOperation(e);
					break;
			}
		}

		/// <summary>
		/// Detaches the handler and drops the buffer reference before the args go back to the pool;
		/// if the pool refuses it, the args are disposed. SendOperation follows the same path.
		/// </summary>
		private void DisconnectOperation(SocketAsyncEventArgs e)
		{
			try
			{
				e.Completed -= Socket_OperationCompleted;
				e.SetBuffer(null, 0, 0);
				usedSocketEventArgs.TryRemove(e);

				if (!socketEventArgsPool.ReleaseReusable(e))
				{
					e.Dispose();
				}
			}
			catch (Exception)
			{				
			}
		}

		private void SendOperation(SocketAsyncEventArgs e)
		{
			try
			{
				e.Completed -= Socket_OperationCompleted;
				e.SetBuffer(null, 0, 0);
				usedSocketEventArgs.TryRemove(e);

				if (!socketEventArgsPool.ReleaseReusable(e))
				{
					e.Dispose();
				}
			}
			catch (Exception)
			{
			}
		}

		private void ReceiveOperation(SocketAsyncEventArgs e)
		{
			try
			{
				if (closed == 1)
				{
					return;
				}

				byte[] buffer;
				// Zero bytes means the peer closed the connection and a socket error ends it too;
				// both close the transport. Otherwise the bytes are copied out, e.g. 512 bytes at
				// Offset 1024 become a fresh 512-byte array, because the pooled buffer is reused
				// by the next receive.
				if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
				{ 
					buffer = new byte[e.BytesTransferred];
					Array.Copy(e.Buffer, e.Offset, buffer, 0, e.BytesTransferred);
				}
				else
				{
					Close();
					return;
				}
				
				// The next receive is posted before the data is raised, which the copy above makes
				// possible since the pooled buffer may be overwritten at once.
				if (!socket.ReceiveAsync(e))
				{
					OnDataReceived(buffer);
					// A synchronous completion is fed back through the dispatcher on a pool
					// thread so the receive loop continues without growing this call stack.
					ThreadPool.QueueUserWorkItem(state => Socket_OperationCompleted(socket, e));
				}
				else
				{
					OnDataReceived(buffer);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Pairs the bytes with the remote endpoint and raises PacketReceived, or stores the packet
		/// if no handler is attached; nothing is raised once the socket reports no remote endpoint.
		/// </summary>
		private void OnDataReceived(byte[] buffer)
		{
			try
			{
				var remoteEndpoint = socket.RemoteEndPoint;
				if (remoteEndpoint == null || buffer == null)
				{
					return;
				}

				if (Logger.Opened && LoggerEx.NetworkTraceLevelEnabled())
				{
					LogManager.LogWithCode(logger, 10011, Convert.ToBase64String(buffer));
				}
				var packet = new GenericEventArgs<OzTuple<IPEndPoint, byte[]>>(new OzTuple<IPEndPoint, byte[]>((IPEndPoint) remoteEndpoint, buffer));
				var handler = packetReceived;
				if (handler != null)
				{
					handler(this, packet);
				}
				else
				{
					receivedPackets.Add(packet);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Closes transport together with socket that has been used for sending and receiving.
		/// </summary>
		public void Close()
		{
			try
			{
				// Only the first call gets past the exchange and tears down; because the return
				// sits inside try, the finally still clears IsConnected and raises Closed on each
				// call.
				if (Interlocked.Exchange(ref closed, 1) != 0)
				{
					return;
				}
				socket.Close();
				connectReset.Close();
				// The receive args are removed from the tracking map first, so the loop below
				// disposes only the send args still in flight.
				receiveSocketAsyncEventArgs.Completed -= Socket_OperationCompleted;
				bufferManager.FreeBuffer(receiveSocketAsyncEventArgs);
				usedSocketEventArgs.TryRemove(receiveSocketAsyncEventArgs);
				// A receive may still be pending after socket.Close, so the args are disposed
				// rather than returned to the pool; disposal waits for that operation to finish.
				receiveSocketAsyncEventArgs.Dispose();
				foreach (var socketAsyncEventArgsKeyValuePair in usedSocketEventArgs)
				{
					var e = socketAsyncEventArgsKeyValuePair.Key;
					e.Dispose();
				}
				LogManager.LogWithCode(logger, 10006);
			}
			catch (Exception e)
			{
				LogManager.LogWithCode(logger, 10007, e.Message);
			}
			finally
			{
				// Runs whether teardown succeeded, failed or was skipped, so Closed subscribers
				// hear of each Close call.
				IsConnected = false;
				OnClosed();
			}
		}
		private void OnClosed()
		{
			var closedEvent = Closed;
			if (closedEvent != null)
			{
				closedEvent(this, EventArgs.Empty);
			}
		}
	}
}
