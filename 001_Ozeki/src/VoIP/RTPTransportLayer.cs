/*
 * Connects a transport to RTP consumers. Datagrams from the transport are decoded into RTPPacket
 * objects, and those flagged as errors are dropped. The rest go through an InstantRTPSequencer,
 * whose PacketReceived this layer raises again as its own event. Sending depends on a closed flag
 * that starts true and becomes false only when Connect succeeds. Close, which the transport's
 * Closed event also triggers, detaches every handler and asks the factory to remove the transport.
 */
namespace Ozeki.VoIP
{
    using System;
    using System.Net;
    using Ozeki.Common;
    using Ozeki.Media;
    using Ozeki.Network;
    using System.Timers;

    /// <summary>
    /// The class implements an RTP transport layer. A transport layer consists of a UDP transport, an RTP sequencer 
    /// and an RTCP interface. 
    /// </summary>
    public class RTPTransportLayer : IRTPTransportLayer
    {
        private readonly ITransport _transport;
        private readonly ITransportFactory _transportFactory;

        private bool _closedFlag;

        private IRTPSequencer _sequencer;
        /// <summary>
        /// The address and port properties read straight from the transport and keep no copy.
        /// </summary>
        public int LocalPort { get { return _transport.LocalPort; } }

        public event EventHandler<RTPPacketArgs> PacketReceived;
        public string LocalAddress { get { return _transport.LocalAddress; } }

        public int RemotePort { get { return _transport.RemotePort; } }

        public string RemoteAddress { get { return _transport.RemoteAddress; } }

        private void OnPacketReceived(RTPPacketArgs packet)
        {
            var handler = PacketReceived;
            if (handler != null)
                handler(this, packet);
        }

        public RTPTransportLayer(ITransportFactory transportFactory, ITransport transport)
        {
            _transport = transport;

            _transport.PacketReceived += TransportPacketReceived;
            _transport.Closed += Transport_Closed;
            _transportFactory = transportFactory;

            // Starts closed, so SendPacket ignores packets until Connect succeeds.
            _closedFlag = true;

            //Create RTP sequencer
            _sequencer = new InstantRTPSequencer();
            _sequencer.PacketReceived += Sequencer_PacketReceived;
        }

        public void Close()
        {
            _closedFlag = true;
            // Detaching the handlers stops events that the transport or sequencer raise afterwards
            // from reaching this layer.
            _sequencer.PacketReceived -= Sequencer_PacketReceived;

            _transport.Closed -= Transport_Closed;
            _transport.PacketReceived -= TransportPacketReceived;
            _transportFactory.Remove(_transport);
        }

        private void Transport_Closed(object sender, EventArgs e)
        {
            Close();
        }

        private void TransportPacketReceived(object sender,
                                             GenericEventArgs<OzTuple<IPEndPoint, byte[]>> genericEventArgs)
        {
            OnDataReceived(genericEventArgs.Item.Item1, genericEventArgs.Item.Item2);
        }



        public void OnDataReceived(IPEndPoint remoteEP, byte[] data)
        {
            var packet = RTPPacket.Decode(data); // to array, parse

            // Undecodable datagrams are dropped without raising any event.
            if (packet.ErrorPacket)
                return;

            var packetArgs = new RTPPacketArgs(packet, remoteEP);
            _sequencer.Put(packetArgs);
        }

        private void Sequencer_PacketReceived(object sender, RTPPacketArgs e)
        {
            OnPacketReceived(e);
        }

        public bool Connect(string address, int port)
        {
            // The sequencer is reset before each new connection. The instant sequencer has nothing
            // to clear.
            _sequencer.Reset();
            var result = _transport.Connect(address, port);
            if (result)
            {
                _closedFlag = false;
            }

            return result;

        }

        public void SendPacket(RTPPacket rtpPacket)
        {
            // Returns silently while closed, so packets sent before a successful Connect or after
            // Close are lost without error.
            if (_closedFlag)
                return;
            _transport.Send(rtpPacket, null);
        }
    }
}
