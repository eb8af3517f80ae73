namespace Ozeki.VoIP
{
    using Ozeki.Common;
    using Ozeki.Network;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Timers;
    using Ozeki.Media;

    /// <summary>
    /// RTCPManager, manages RTCP packets. 
    /// </summary>
    internal class RTCPManager
    {
        #region VARIABLES

        private readonly ITransport _udpTransport;
        private const double RTCPMinTime = 5.0;
        private const double RTCPSenderBwFraction = 0.25;
        private const double RTCPRcvrBwFraction = 0.75;
        private const double RTCPSizeGain = .0625;
        private uint _selfSSRC;
        private Stopwatch _receiverReportTimer;
        /// <summary>
        /// Milliseconds on _receiverReportTimer when the last UDP packet arrived; the report timer
        /// compares against this to detect silence.
        /// </summary>
        private long _lastReceived;
        private uint _penultimateSendRTPTimeStamp;
        private uint _lastSendRTPTimeStamp;
        private uint _penultimateReceivedRTPTimeStamp;
        private uint _lastReceivedRTPTimeStamp;
        public uint SendersPacketCount;
        public uint SendersOctetCount;
        private uint _remoteSSRC;
        private uint _newjitter;
        private uint _oldjitter;
        private uint _fractionlost;
        /// <summary>
        /// Running average RTCP packet size in bytes, seeded at 128 and smoothed with RTCPSizeGain
        /// (1/16) each time a report is sent.
        /// </summary>
        private double _avgRTCPSize = 128;
        /// <summary>
        /// Stored in bytes; the BandWidth property exposes it divided by 1024, so 65536 reads back
        /// as 64.
        /// </summary>
        private double _bandWidth = 65536;
        private readonly Timer _timer;
        // Last 32 bits of NTP bits, this is to identify where was the remote host while it was sendin SR packets
        private uint _lastLSRTimestamp32;
        private DateTime _lastSRReceived;
        private string _remoteEndpoint;
        private readonly Random _r;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Return the SelfSSRC value. 
        /// </summary>
        private uint SelfSSRC
        {
            get { return _selfSSRC; }
            // Changing the SSRC starts a new source, so the sender packet and octet counters
            // restart at zero.
            set { _selfSSRC = value; SendersPacketCount = 0; SendersOctetCount = 0; }
        }

        /// <summary>
        /// Fraction lost since last Sender or Receiver Report.
        /// </summary>
        public uint FractionLost { get; set; }

        /// <summary>
        /// Cumulative number of packet lost since the begining of reception. 
        /// </summary>
        public uint TotalPacketLost { get; set; }

        /// <summary>
        /// RTP timestamp just sent in the most recent RTP data packet, or zero if no packet has yet been sent.
        /// </summary>
        public uint LastSendRTPTimeStamp
        {
            get { return _lastSendRTPTimeStamp; }
            set
            {
                // The previous value is kept so the jitter estimate can compare the spacing of the
                // last two sent timestamps.
                _penultimateSendRTPTimeStamp = _lastSendRTPTimeStamp;
                _lastSendRTPTimeStamp = value;
            }
        }

        /// <summary>
        /// RTP timestamp just received in the most recent RTP data packet, or zero if no packet has yet been received.
        /// </summary>
        public uint LastReceivedRTPTimeStamp
        {
            get
            {
                return _lastReceivedRTPTimeStamp;
            }
            set
            {
                // The previous value is kept so the jitter estimate can compare the spacing of the
                // last two received timestamps.
                _penultimateReceivedRTPTimeStamp = _lastReceivedRTPTimeStamp;
                _lastReceivedRTPTimeStamp = value;
            }
        }

        /// <summary>
        /// True is the RTCP session is closed, otherwise false.
        /// </summary>
        public bool ClosedFlag { get; set; } = false;

        /// <summary>
        /// Extended highest sequence number received in an RTP data packet from source SSRC_n.
        /// </summary>
        public uint ExtendedHighestSequenceNumberReceived { get; set; }

        /// <summary>
        /// A timestamp that can be used to determine how long since the lats sender report was received.
        /// </summary>
        public uint LastSRTimestamp { get; set; }

        /// <summary>
        /// Delay since last LastSRTimestamp. 
        /// </summary>
        public uint DelaySinceLastSRDLSR { get; set; }

        /// <summary>
        /// Remote peer SSRC value. 
        /// </summary>
        public uint RemoteSSRC
        {
            get { return _remoteSSRC; }
            set { _remoteSSRC = value; }
        }

        /// <summary>
        /// Bandwidth is required to transmit RTP streams. Bandwidth in kilobyte.
        /// </summary>
        public double BandWidth
        {
            // Example: an internal 65536 bytes reads as 64, and setting 32 stores 32768.
            get { return _bandWidth / 1024; }
            set
            {
                _bandWidth = value * 1024;
            }
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Create a new RTCPManager object. 
        /// </summary>
        /// <param name="transport"></param>
        /// <param name="selfSSRC"></param>
        /// <param name="remoteSSRC"></param>
        public RTCPManager(ITransport transport, uint selfSSRC, uint remoteSSRC)
        {
            // Inicialization.
            _udpTransport = transport;
            // Goes through the property so the sender counters are also cleared.
            SelfSSRC = selfSSRC;
            _remoteSSRC = remoteSSRC;
            _r = new Random();
            _timer = new Timer();
            // Without a transport the manager has no events wired and _receiverReportTimer stays
            // null, so only construction is safe in that state.
            if (_udpTransport == null)
                return;
            _udpTransport.PacketReceived += UDPTransportPacketReceived;
            _timer.Elapsed += RTCPPacketSenderElapsed;
            _receiverReportTimer = new Stopwatch();
            _receiverReportTimer.Start();
            _lastReceived = 0;
        }

        /// <summary>
        /// Method that handles packet reception 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="genericEventArgs"></param>
        private void UDPTransportPacketReceived(object sender,
                                                GenericEventArgs<Common.OzTuple<IPEndPoint, byte[]>> genericEventArgs)
        {
            // If the timer is not running start it. 
            if (!_timer.Enabled)
                _timer.Start();

            // The stopwatch is stopped after 3 seconds of silence, so a new packet restarts it
            // before the arrival time is read.
            if (!_receiverReportTimer.IsRunning)
                _receiverReportTimer.Start();
            _lastReceived = _receiverReportTimer.ElapsedMilliseconds;

            // Parse packets. 
            foreach (var pac in RTCPCompoundPacket.GetPackets(genericEventArgs.Item.Item2, _remoteSSRC))
            {
                // If the packet is SR packet we need to save the timestamp.
                if (pac.GetPachetType == RTCPPacketType.SR)
                {
                    var p = (RTCPPacketSR)pac;
                    // A sender report updates the remote SSRC, so later parses filter on this
                    // source.
                    _remoteSSRC = p.SSRCS;
                    _lastLSRTimestamp32 = p.GetLSRTimeStamp;
                    _lastSRReceived = DateTime.Now;
                }

                // If the packet is not from us we check for network congestion.
                if (pac.RC == 0) continue;
                // Only packets that carry at least one report block hold a jitter value worth
                // keeping.
                _newjitter = pac.Jitter_1;
                if (pac.SSRCS == 0 || pac.SSRCS == RemoteSSRC) continue;
                RemoteSSRC = pac.SSRCS;
            }

        }

        /// <summary>
        /// Start the channel and RTCP process too. 
        /// </summary>
        public void StartChannel()
        {
            // Stopped first so Interval can be changed before the first scheduled report.
            _timer.Stop();
            if (_remoteSSRC != 0) // Sender
                SenderReportData(); // We prepare a sender report first
            else
                ReceivedReportData(); // On the other side if _remoteSSRC is 0 we prepare a receiver packet.

            // The first report goes out after the 5 second minimum; later intervals come from
            // RTCPInterval.
            _timer.Interval = RTCPMinTime * 1000;
            _timer.Start();
        }

        #region RTCP PACKETS

        /// <summary>
        /// Timer elapsed event handler, send out report packets.
        /// </summary>
        private void RTCPPacketSenderElapsed(object sender, ElapsedEventArgs e)
        {
            // If we do not get a resonse to packet from 3 sec. we close the timer.
            if (_receiverReportTimer.ElapsedMilliseconds - _lastReceived > 3 * 1000)
            {
                _timer.Stop();
                _receiverReportTimer.Stop();
                return;
            }

            // Reports are sent only while a remote SSRC is known; with zero the timer keeps
            // running but sends nothing.
            if (_remoteSSRC != 0) // Sender
            {
                var packet = SenderReportData();
                SendReport(packet);

                // Calculate estimated time when we need to send the next packet. 
                _timer.Interval = RTCPInterval(_bandWidth, true, packet.Bytes.Length) * 1000;
                // Example: with an average of 128 and a 60 byte packet, 0.0625*60 + 0.9375*128 =
                // 123.75.
                _avgRTCPSize = (RTCPSizeGain * packet.Bytes.Length) + ((1 - RTCPSizeGain) * _avgRTCPSize);
            }

        }

        /// <summary>
        /// Send RTCP packet. 
        /// </summary>
        /// <param name="packet"></param>
        private void SendReport(IPacket packet)
        {
            // A closed session drops reports silently instead of sending them.
            if (ClosedFlag)
                return;

            // Send packet. 
            lock (this)
            {
                // Nothing is sent until RemoteHostEndPoint has stored an address, and the stored
                // address must parse as an IP literal.
                if (!string.IsNullOrEmpty(_remoteEndpoint))
                {
                    // Create Endpoint.
                    var remoteEp = new IPEndPoint(IPAddress.Parse(_remoteEndpoint), _udpTransport.RemotePort);
                    _udpTransport.Send(packet, remoteEp);
                }
            }
        }

        /// <summary>
        /// Receiver packet own. 
        /// </summary>
        private IPacket ReceivedReportData()
        {
            var p = new RTCPCompoundPacket();

            // The first packet is always a receiver report packet. All the other packets must follow
            // to generate a compound packet.
            var rrp = new RTCPPacketRR(SelfSSRC) { SSRC_1 = SelfSSRC };
            p.AddPacket(rrp);

            // The second packet is always a source description packet. 
            var sdes = new RTCPPacketSDES(SelfSSRC);
            p.AddPacket(sdes);

            return p;
        }

        /// <summary>
        /// Parse the sender report and generate the compound packet. 
        /// </summary>
        private IPacket SenderReportData()
        {
            var p = new RTCPCompoundPacket();
            // The first packet is always a sender or receiver report packet. All the other packets must follow
            // to generate a compound packet.
            var srp = new RTCPPacketSR(SelfSSRC)
            {
                RTP = LastSendRTPTimeStamp,
                SPC = SendersPacketCount,
                SOC = SendersOctetCount,
                SSRC_1 = _remoteSSRC,
                FL_1 = FractionLostNumber(),
                TPL_1 = TotalPacketLost,
                EHSNR_1 = LastReceivedRTPTimeStamp, // For redundency.
                Jitter_1 = JitterNumber(),
                LSR_1 = _lastLSRTimestamp32,
                LSRReceived = _lastSRReceived
            };
            p.AddPacket(srp);

            // The second packet is always a source description packet. 
            var sdes = new RTCPPacketSDES(SelfSSRC) { SSRC_1 = SelfSSRC };
            p.AddPacket(sdes);

            return p;
        }

        /// <summary>
        /// Bye packet parse and generation. 
        ///
        /// </summary>
        /// <returns></returns>
        private IPacket ByePacket()
        {
            // A BYE packet indicates the end of the RTP packet stream. The receiving application should timeout and 
            // go idle if it does not receive either periodic RTP or an BYE packet within several report intervals. 
            // The BYE packet can carry an explanation of the reason for leaving.  
            var p = new RTCPCompoundPacket();

            // The first packet is always a sender or receiver report packet. All the other packets must follow
            // to generate a compound packet.
            var srp = new RTCPPacketSR(SelfSSRC)
            {
                RTP = LastSendRTPTimeStamp,
                SPC = SendersPacketCount,
                SOC = SendersOctetCount,
                SSRC_1 = _remoteSSRC,
                FL_1 = FractionLostNumber(),
                TPL_1 = TotalPacketLost,
                EHSNR_1 = LastReceivedRTPTimeStamp, // For redundency.
                Jitter_1 = JitterNumber(),
                LSR_1 = _lastLSRTimestamp32,
                LSRReceived = _lastSRReceived
            };
            // The sender report is added twice, so the compound carries two copies of it.
            p.AddPacket(srp);
            p.AddPacket(srp);

            // The second packet is always a source description packet. 
            var sdes = new RTCPPacketSDES(SelfSSRC) { SSRC_1 = SelfSSRC };
            p.AddPacket(sdes);

            var bye = new RTCPPacketBye(SelfSSRC);
            p.AddPacket(bye);
            return p;
        }

        #endregion

        /// <summary>
        /// Stop the RTCP channel. 
        /// </summary>
        public void StopChannel(ITransportFactory transportFactory)
        {
            // Unregister event handlers.
            _timer.Stop();
            _receiverReportTimer.Stop();
            // The manager is detached from the transport before the factory removes it, so no
            // handler runs on a removed transport.
            _udpTransport.PacketReceived -= UDPTransportPacketReceived;
            _timer.Elapsed -= RTCPPacketSenderElapsed;
            transportFactory.Remove(_udpTransport);
        }

        /// <summary>
        /// Register Remote Endpoint, it is need for communication
        /// </summary>
        public void RemoteHostEndPoint(string remoteEndPoint, int port)
        {
            // Locks on the same object as SendReport, so a send never uses a half-updated
            // endpoint.
            lock (this)
            {
                _udpTransport.Connect(remoteEndPoint, port);
                _remoteEndpoint = remoteEndPoint;
            }
        }

        #region Bandwidth estimation & RTCP scheduling 
        /// <summary>
        /// The RTCP packet must be an average packet duration of 5% of the RTP bandwidth. The overall RTP bandwidth
        /// fraction is 75% for the receivers and 25% for senders.
        /// </summary>
        /// <param name="rtcpBandwidth">Bandwith, bit per second</param>
        /// <param name="weSent">whether this was the sender or the receiver. True if this is a sender</param>
        /// <param name="packetSize">Packet length , byte.</param>
        /// <param name="initial">Is this the first computaion for this host</param>
        /// <param name="members">Current members </param>
        /// <param name="senders">Current senders</param>
        private double RTCPInterval(double rtcpBandwidth, bool weSent, int packetSize, bool initial = false, int members = 2, int senders = 1)
        {
            // Minimum RTCP interval for senders and receivers are 5sec, or 2.5s if the session is new.
            var minInterval = RTCPMinTime;
            if (initial)
            {
                // The first interval is halved, to 2.5 s, and the average size is reset to its 128
                // byte seed.
                minInterval = minInterval / 2.0;
                _avgRTCPSize = 128;
            }

            // We’d have to check whether the SR sending member is currently active in order to determine
            // if the member should be counted in the session or receiver bandwidth calculation
            // stands for rule from RFCc §6.2/RTP.
            var numberOfMembers = members;
            // The bandwidth is split only when senders are under a quarter of the members; with
            // the defaults 1 < 0.5 is false, so no split happens.
            if (senders > 0 && senders < members * RTCPSenderBwFraction)
            {
                // If we are a sender.
                if (weSent)
                {
                    rtcpBandwidth *= RTCPSenderBwFraction;
                    numberOfMembers = senders;
                }
                else
                {
                    rtcpBandwidth *= RTCPRcvrBwFraction;
                    numberOfMembers -= senders;
                }
            }

            // Exponential average with gain 1/16, so one packet moves the average by a sixteenth
            // of its difference.
            _avgRTCPSize += (packetSize - _avgRTCPSize) * RTCPSizeGain;
            // Example: 128 bytes * 2 members / 65536 is about 0.004 s, so the 5 s floor usually
            // wins.
            var t = _avgRTCPSize * numberOfMembers / rtcpBandwidth;
            // The random factor spreads t over [0.5, 1.5) times its value so that reports from
            // different hosts do not line up.
            t = t * (_r.NextDouble() + 0.5);
            if (t < minInterval) t = minInterval;

            return t;
        }


        #endregion


        #region Calculate statistical information of RTP channel

        /// <summary>
        /// Jitter is the interarrival of jitter of packet transmission (see §6.4.1/RTP). Implemetation in §A.8/RTP.
        /// This is an estimate of the statistical variance of the RTP data packet interarrival time, measured in timestamp
        /// units and expressed as an unsigned integer. 
        ///
        /// Ji = Ji_1 + ((|Di_1,i| - Ji_1) / 16)  
        ///
        /// J(i) is the jitter of the packet sent in the ith RTP data packet.
        /// D(i, j) = (Rj - Ri) - (Sj - Si) = (Rj - Sj) - (Ri - Si)
        /// Where Sj is the timestamp from RTP packet j, and Rj is the time of arrival in timestamp units for 
        /// packet i. D(i, j) is the difference in packet's spacing.
        /// </summary>
        private uint JitterNumber()
        {
            // At least two sent and two received timestamps are needed before any spacing can be
            // measured.
            if (_penultimateReceivedRTPTimeStamp == 0 || _penultimateSendRTPTimeStamp == 0)
                return 0;

            // The unsigned difference is cast to int so that a wrap-around reads as a small
            // negative value before Math.Abs.
            uint d = Convert.ToUInt32(Math.Abs((int)(LastReceivedRTPTimeStamp - _penultimateReceivedRTPTimeStamp - (LastSendRTPTimeStamp - _penultimateSendRTPTimeStamp))));
            uint jitter = (uint)((long)_oldjitter + ((long)d - (long)_oldjitter) / 16);
            _oldjitter = jitter;
            return jitter;
        }

        /// <summary>
        /// This is a fraction lost 8bit value calculated as a follows:
        /// expected_nr_of_rcv_packets - nr_of_rcvd_packets .With FRACTION. After this we must reset those values to zero.
        /// </summary>
        /// <returns></returns>
        private uint FractionLostNumber()
        {
            uint temp = FractionLost;
            // Each value is reported only once; the next report starts again from zero.
            FractionLost = 0; //reset value for our next search. sec. 6.4.1/RTP.
            return temp;
        }
        #endregion


        #endregion
    }
}
