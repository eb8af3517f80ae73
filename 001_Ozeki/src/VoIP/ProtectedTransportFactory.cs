/*
 * Wraps a real transport factory and gates it on a strong-name signature check of the executing
 * assembly, run once in the constructor. When verified, transport creation, port listening,
 * unsubscribing and removal go to the real factory. Otherwise creation returns ProtectedTransport
 * objects, and listen and unsubscribe report success without acting. Port range, address, type and
 * Close always pass through to the real factory.
 */
using System;
using System.Collections.Generic;
using Ozeki.Network;
using Ozeki.Common;
using System.Reflection;

namespace Ozeki.VoIP
{
    public class ProtectedTransportFactory : ITransportFactory
    {
        /// <summary>
        /// The verification result, written by the native call; it stays false unless that call
        /// sets it.
        /// </summary>
        bool isVerified;
        /// <summary>
        /// Used only for the transports built when unverified; the TransportType property reports
        /// the real factory's type instead.
        /// </summary>
        TransportType transportType;

        public ProtectedTransportFactory(ITransportFactory realTransportFactory, TransportType transportType)
        {
            this.transportType = transportType;
            RealTransportFactory = realTransportFactory;
            VoIPNativeAPI.StrongNameSignatureVerificationEx(Assembly.GetExecutingAssembly().Location, false, out isVerified);
        }

		/// <summary>
		/// Copies the stored verification result instead of repeating the native check. The MinPort
		/// and MaxPort assignments write the source's values back into the same real factory.
		/// </summary>
		public ProtectedTransportFactory( ProtectedTransportFactory fromFactory )
		{
			RealTransportFactory = fromFactory.RealTransportFactory;
			isVerified = fromFactory.isVerified;
			transportType = fromFactory.transportType;
			MinPort = fromFactory.MinPort;
			MaxPort = fromFactory.MaxPort;
		}


        public ITransportFactory RealTransportFactory { get; private set; }

        public int MinPort
        {
            get
            {
                return RealTransportFactory.MinPort;
            }
            set
            {
                RealTransportFactory.MinPort = value;
            }
        }

        public int MaxPort
        {
            get
            {
                return RealTransportFactory.MaxPort;
            }
            set
            {
                RealTransportFactory.MaxPort = value;
            }
        }

        public IEnumerable<int> ReservedPorts
        {
            get { return RealTransportFactory.ReservedPorts; }
        }

        public string LocalAddress
        {
            get
            {
                return RealTransportFactory.LocalAddress;
            }
        }

        public TransportType TransportType
        {
            get
            {
                return RealTransportFactory.TransportType;
            }
        }

        public ITransport CreateTransport(bool evenPort)
        {
            if (isVerified)
            {
                return RealTransportFactory.CreateTransport(evenPort);
            }

            // When unverified, the transport reports the real factory's MaxPort as its port and
            // evenPort is ignored.
            return new ProtectedTransport(RealTransportFactory.LocalAddress, RealTransportFactory.MaxPort, transportType);

        }

        public ITransport CreateTransport(int localPort)
        {

            if (isVerified)
            {
                return RealTransportFactory.CreateTransport(localPort);
            }

            // When unverified, the requested port is only recorded on the returned transport.
            return new ProtectedTransport(RealTransportFactory.LocalAddress, localPort, transportType);

        }

        public bool ListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
        {
            // When unverified, listening reports success without registering the callback.
            return isVerified ? RealTransportFactory.ListenPort(port, callback) : true;
        }

        public UnsubscribePortResult UnsubscribeListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
        {
            return isVerified ? RealTransportFactory.UnsubscribeListenPort(port, callback) : UnsubscribePortResult.Success;
        }

        public void Remove(ITransport transport)
        {
            // When unverified there is nothing to remove, because such transports did not come
            // from the real factory.
            if (isVerified) RealTransportFactory.Remove(transport);
        }

        public void Close()
        {
            // Close is not gated by the verification result.
            RealTransportFactory.Close();
        }
    }
}
