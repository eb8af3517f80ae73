using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ozeki.Common;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki.Media
{
    /// <summary>
    /// An RTP media channel of a call, base of the audio and video channels. It sends media in
    /// RTP (SRTP once crypto parameters are set) to the remote host, with RTCP reports on the next
    /// local port, and raises MediaDataReceived with what arrives, decoded by the negotiated codec
    /// of its payload type. Raw media to send is buffered and encoded with the codec chosen by the
    /// channel config, the preferred payload types or the negotiated order, in this order.
    /// </summary>
    public abstract class MediaChannel : IMediaChannel
    {
        private static int lastChannelID;

        private readonly bool _evenPort;
        private readonly object _sendSync = new object();
        private readonly IPacketProviderFactory _providerFactory = new StaticRTPProviderFactory();
        private readonly ConcurrentDictionary<MediaPacketType, IRTPPacketProvider> _sendProviders = new ConcurrentDictionary<MediaPacketType, IRTPPacketProvider>();
        private readonly ConcurrentDictionary<int, IRTPPacketProvider> _receiveProviders = new ConcurrentDictionary<int, IRTPPacketProvider>();
        private readonly IRTPMediaDataBuffer _buffer;
        private readonly uint _ssrc;
        private ushort _sequenceNumber;
        private IRTPCrypto _crypto = new RTPCrypto();
        private IRTPTransportLayer _transportLayer;
        private ITransportFactory _transportFactory;
        private RTCPManager _rtcpManager;
        private RtcpInfo _rtcpInfo;
        private List<CodecPayloadType> _defaultPayloadTypes = new List<CodecPayloadType>();
        private bool _connected;
        private int _closed;

        public int ChannelID { get; private set; }

        public MediaType MediaType { get; private set; }

        public int LocalPort
        {
            get { return _transportLayer != null ? _transportLayer.LocalPort : 0; }
        }

        public string LocalAddress
        {
            get { return _transportLayer != null ? _transportLayer.LocalAddress : null; }
        }

        public string RemoteAddress
        {
            get { return _transportLayer != null ? _transportLayer.RemoteAddress : null; }
        }

        public int RemotePort
        {
            get { return _transportLayer != null ? _transportLayer.RemotePort : 0; }
        }

        public string RemoteRtspServerAddress { get; set; }

        /// <summary>
        /// The config last set; its SelectedCodec is the codec the channel encodes with.
        /// </summary>
        public MediaChannelConfig CodecConfig { get; set; }

        public IRTPTransportLayer TransportLayer
        {
            get { return _transportLayer; }
            set
            {
                if (_transportLayer != null)
                    _transportLayer.PacketReceived -= TransportLayer_PacketReceived;
                _transportLayer = value;
                if (_transportLayer != null)
                    _transportLayer.PacketReceived += TransportLayer_PacketReceived;
            }
        }

        /// <summary>
        /// Set by the audio and video channels.
        /// </summary>
        protected ILog Logger { get; set; }

        /// <summary>
        /// The negotiated codecs of this channel by payload type; null before the first
        /// negotiation.
        /// </summary>
        protected ChannelMediaStrategy MediaStrategy { get; private set; }

        public event EventHandler<MediaDataReceivedEventArgs> MediaDataReceived;

        public event EventHandler<PayloadTypeChangedEventArgs> EncoderChanged;

        /// <summary>
        /// No timeout policy reaches a channel, so a channel never raises this.
        /// </summary>
        public event EventHandler<MediaDataTimedOutEventArgs> MediaDataTimedOut;

        /// <summary>
        /// With evenPort the RTP port is taken even, so that RTCP has the odd port above it.
        /// </summary>
        protected MediaChannel(MediaType mediaType, bool evenPort = false)
        {
            MediaType = mediaType;
            _evenPort = evenPort;
            ChannelID = Interlocked.Increment(ref lastChannelID);
            CodecConfig = new MediaChannelConfig();
            _ssrc = (uint)Random.Shared.NextInt64(1, uint.MaxValue);
            _sequenceNumber = (ushort)Random.Shared.Next(ushort.MaxValue);
            _buffer = MediaDataBufferFactory.Create(mediaType);
            _buffer.SendIndication += Buffer_SendIndication;
        }

        /// <summary>
        /// Opens the RTP transport on localRtpPort, or on a port of the factory's range when none is
        /// given (-1, or 0 as IMediaChannelInfoFactory passes by default), and the RTCP transport on
        /// the port above it if that is free. False if no RTP port could be opened.
        /// </summary>
        internal bool CreateTransportLayer(ITransportFactory transportFactory, int localRtpPort)
        {
            ITransport transport = localRtpPort <= 0
                ? transportFactory.CreateTransport(_evenPort)
                : transportFactory.CreateTransport(localRtpPort);
            if (transport == null)
                return false;

            _transportFactory = transportFactory;
            TransportLayer = new RTPTransportLayer(transportFactory, transport);

            ITransport rtcpTransport = transportFactory.CreateTransport(transport.LocalPort + 1);
            if (rtcpTransport != null)
                _rtcpManager = new RTCPManager(rtcpTransport, _ssrc, 0);
            return true;
        }

        public abstract void SendMediaData(MediaData mediaData);

        /// <summary>
        /// Sends one telephone event payload (RFC 4733) with the given payload type. The media
        /// time stamp (ms) is turned into the 8000 Hz clock of telephone events.
        /// </summary>
        public void SendRTPEvent(int payloadType, AudioData audioData)
        {
            Send(MediaPacketType.RTP_EVENT, payloadType, audioData.Data, audioData.Timestamp, 8000);
        }

        public void ConnectToRemoteHost(string address, int port, MediaChannelDescription dummySourceDesc)
        {
            if (_closed == 1 || _transportLayer == null)
                return;
            _connected = _transportLayer.Connect(address, port);
            if (Logger != null)
                Logger.Log(LogLevel.Debug, 0, string.Format("RTP {0}:{1} connected to {2}:{3}: {4}", LocalAddress, LocalPort, address, port, _connected));

            if (_rtcpManager == null)
                return;
            // RTCP goes to the rtcp attribute's port, to the RTP port when multiplexed, and
            // otherwise to the port above the RTP port.
            int rtcpPort = port + 1;
            if (_rtcpInfo != null && _rtcpInfo.IsMultiplexed)
                rtcpPort = port;
            else if (_rtcpInfo != null && _rtcpInfo.Port > 0)
                rtcpPort = _rtcpInfo.Port;
            _rtcpManager.RemoteHostEndPoint(address, rtcpPort);
            _rtcpManager.StartChannel();
        }

        public void SetMediaStrategy(ChannelMediaStrategy mediaStrategy)
        {
            MediaStrategy = mediaStrategy;
            // New codecs may map the payload types to other packet types.
            _sendProviders.Clear();
            _receiveProviders.Clear();
            SelectEncoder();
        }

        /// <summary>
        /// Media is sent with the local side's parameters and received with the remote side's.
        /// </summary>
        public void SetCryptoParameters(CryptoDescription localParameter, CryptoDescription remoteParamater)
        {
            _crypto = new SRTPCrypto(localParameter, remoteParamater);
        }

        /// <summary>
        /// The negotiated codec order, used when the config names no available codec.
        /// </summary>
        public void SetDefaultPayloadTypes(List<CodecPayloadType> codecOrder)
        {
            _defaultPayloadTypes = codecOrder ?? new List<CodecPayloadType>();
            SelectEncoder();
        }

        /// <summary>
        /// False for a null config.
        /// </summary>
        public bool SetChannelConfig(MediaChannelConfig config)
        {
            if (config == null)
                return false;
            CodecConfig = config;
            SelectEncoder();
            return true;
        }

        public void SetRtcpInfo(RtcpInfo rtcpInfo)
        {
            _rtcpInfo = rtcpInfo;
        }

        /// <summary>
        /// The channel of the other media type decodes everything it receives.
        /// </summary>
        public virtual bool CheckDecodeRequired(ICollection<IEnumerable<AudioType>> audioTypes)
        {
            return true;
        }

        public virtual bool CheckDecodeRequired(ICollection<IEnumerable<VideoType>> videoTypes)
        {
            return true;
        }

        public void Close()
        {
            if (Interlocked.Exchange(ref _closed, 1) != 0)
                return;
            _buffer.SendIndication -= Buffer_SendIndication;
            _buffer.Close();
            if (_rtcpManager != null)
            {
                _rtcpManager.ClosedFlag = true;
                _rtcpManager.StopChannel(_transportFactory);
            }
            var transportLayer = _transportLayer;
            TransportLayer = null;
            if (transportLayer != null)
                transportLayer.Close();
            if (Logger != null)
                Logger.Log(LogLevel.Debug, 0, "RTP channel closed");
        }

        /// <summary>
        /// Queues raw media; the buffer hands it back for encoding one packet at a time.
        /// </summary>
        protected void EnqueueMediaData(MediaData mediaData)
        {
            if (_closed == 0)
                _buffer.Put(mediaData);
        }

        /// <summary>
        /// Sends already encoded data with the given payload type, packed as the codec of that
        /// type requires.
        /// </summary>
        protected void SendEncodedMediaData(int payloadType, byte[] data, MediaData mediaData)
        {
            var packetType = MediaPacketType.RTP;
            int clockRate = MediaType == MediaType.Video ? 90000 : 8000;
            if (MediaStrategy != null)
            {
                packetType = MediaStrategy.CreateRemoteMediaPacketType(payloadType);
                if (packetType == MediaPacketType.Unknown)
                    packetType = MediaPacketType.RTP;
                ICodec codec = MediaStrategy.GetRemoteCodec(payloadType);
                if (codec != null && MediaType == MediaType.Audio)
                    clockRate = codec.SampleRate;
            }
            Send(packetType, payloadType, data, mediaData.Timestamp, clockRate);
        }

        /// <summary>
        /// Builds the received media data of a payload; decoded tells whether the codec decoded
        /// it, and dynamicPayload is the payload type it came with.
        /// </summary>
        protected abstract MediaData CreateMediaData(ICodec codec, byte[] data, bool decoded, uint timestamp, int dynamicPayload);

        protected virtual byte[] EncodeMediaData(ICodec codec, MediaData mediaData)
        {
            return codec.Encode(mediaData.Data);
        }

        /// <summary>
        /// The media time stamp counts milliseconds; RTP counts in the codec's clock.
        /// </summary>
        private void Send(MediaPacketType packetType, int payloadType, byte[] data, uint timestamp, int clockRate)
        {
            if (_closed == 1 || !_connected || data == null)
                return;
            uint rtpTimestamp = unchecked((uint)((ulong)timestamp * (ulong)clockRate / 1000));
            var mediaPacket = new MediaPacket(packetType, data, payloadType, rtpTimestamp);
            IRTPPacketProvider provider = _sendProviders.GetOrAdd(packetType, type => CreateProvider(type));

            lock (_sendSync)
            {
                List<RTPPacket> packets = provider.CreateRTPPackets(mediaPacket, _ssrc, rtpTimestamp, _sequenceNumber);
                foreach (var packet in packets)
                {
                    _sequenceNumber = packet.SequenceNumber;
                    RTPPacket encrypted = _crypto.Encrypt(packet);
                    if (encrypted == null)
                        continue;
                    _transportLayer.SendPacket(encrypted);
                    if (_rtcpManager != null)
                    {
                        _rtcpManager.SendersPacketCount++;
                        _rtcpManager.SendersOctetCount += (uint)packet.PayloadLength;
                        _rtcpManager.LastSendRTPTimeStamp = packet.Timestamp;
                    }
                }
            }
        }

        private IRTPPacketProvider CreateProvider(MediaPacketType packetType)
        {
            IRTPPacketProvider provider = _providerFactory.CreateRTPPacketProvider(packetType);
            if (MediaStrategy != null)
                provider.SetChannelStrategy(MediaStrategy);
            return provider;
        }

        /// <summary>
        /// Picks the codec to encode with: the config's selected codec if it was negotiated, then
        /// the first negotiated of the preferred payload types, then of the negotiated order, then
        /// the first negotiated codec. The buffer is switched to it and EncoderChanged raised when
        /// it differs from the one before.
        /// </summary>
        private void SelectEncoder()
        {
            ChannelMediaStrategy strategy = MediaStrategy;
            MediaChannelConfig config = CodecConfig;
            if (strategy == null || config == null)
                return;
            var descriptions = strategy.GetCodecDescriptions().ToList();
            if (descriptions.Count == 0)
                return;

            var order = new List<CodecPayloadType>();
            if (config.SelectedCodec != null)
                order.Add(config.SelectedCodec.CodecType);
            order.AddRange(config.PreferredPayloadTypes);
            order.AddRange(_defaultPayloadTypes);

            CodecDescription chosen = null;
            foreach (var codecType in order)
            {
                chosen = descriptions.FirstOrDefault(d => d.CodecType == codecType);
                if (chosen != null)
                    break;
            }
            if (chosen == null)
                chosen = descriptions[0];

            CodecDescription previous = config.SelectedCodec;
            config.SelectedCodec = chosen;
            _buffer.UpdateSelectedCodec(chosen, strategy);
            if (previous != null && previous.Equals(chosen) && previous.CodecPayloadType == chosen.CodecPayloadType)
                return;
            var handler = EncoderChanged;
            if (handler != null)
                handler(this, new PayloadTypeChangedEventArgs(chosen));
        }

        private void Buffer_SendIndication(object sender, MediaDataSendIndicationEventArgs e)
        {
            ChannelMediaStrategy strategy = MediaStrategy;
            if (strategy == null)
                return;
            ICodec codec = strategy.GetRemoteCodec(e.PayloadType);
            if (codec == null)
                return;
            SendEncodedMediaData(e.PayloadType, EncodeMediaData(codec, e.MediaData), e.MediaData);
        }

        /// <summary>
        /// Packets of a payload type that was not negotiated are dropped, as are those that fail
        /// SRTP authentication.
        /// </summary>
        private void TransportLayer_PacketReceived(object sender, RTPPacketArgs e)
        {
            ChannelMediaStrategy strategy = MediaStrategy;
            if (_closed == 1 || strategy == null)
                return;
            RTPPacket packet = _crypto.Decrypt(e.RTPPacket);
            if (packet == null)
                return;
            if (_rtcpManager != null)
            {
                _rtcpManager.LastReceivedRTPTimeStamp = packet.Timestamp;
                if (_rtcpManager.RemoteSSRC == 0)
                    _rtcpManager.RemoteSSRC = packet.SSRCIdentifier;
            }

            int payloadType = packet.PayloadType;
            MediaPacketType packetType = strategy.CreateLocalMediaPacketType(payloadType);
            if (packetType == MediaPacketType.Unknown)
                return;
            IRTPPacketProvider provider = _receiveProviders.GetOrAdd(payloadType, pt => CreateProvider(packetType));
            MediaPacket mediaPacket = provider.CreateMediaPacket(packet);
            if (mediaPacket == null)
                return;

            if (mediaPacket.AggregatedMediaPackets == null)
            {
                OnMediaPacketReceived(strategy, mediaPacket);
                return;
            }
            foreach (var item in mediaPacket.AggregatedMediaPackets)
                OnMediaPacketReceived(strategy, item);
        }

        /// <summary>
        /// Telephone events are passed on as DTMF audio; other media is decoded.
        /// </summary>
        private void OnMediaPacketReceived(ChannelMediaStrategy strategy, MediaPacket mediaPacket)
        {
            MediaData mediaData;
            if (mediaPacket.MediaPacketType == MediaPacketType.RTP_EVENT)
            {
                mediaData = new AudioData(new AudioFormat(audioType: AudioType.DTMF), mediaPacket.Payload, mediaPacket.TimeStamp);
            }
            else
            {
                ICodec codec = strategy.GetLocalCodec(mediaPacket.PayloadType);
                if (codec == null)
                    return;
                mediaData = CreateMediaData(codec, codec.Decode(mediaPacket.Payload), true, mediaPacket.TimeStamp, mediaPacket.PayloadType);
            }

            var handler = MediaDataReceived;
            if (handler != null)
                handler(this, new MediaDataReceivedEventArgs(this, mediaData, mediaPacket.PayloadType));
        }
    }
}
