using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// H264PacketProvider is needed for the sdk to make the data into H264 and RTP packets, which can be sent over the
    /// network for H264 link.
    /// </summary>
    public class H264PacketProvider : IRTPPacketProvider
    {
        private H264Packetizer packetizer;
        private H264Depacketizer depacketizer;
        private ILog logger;

        public H264PacketProvider()
        {
            packetizer = new H264Packetizer();
            depacketizer = new H264Depacketizer();
            // The assignment is made twice, but it has the same effect as a single one.
            logger = logger = LogManager.GetLogger("RTP.PacketProviders.H264");
        }

        /// <summary>
        /// Encapsulates H264 data into H264 packet, and then into RTP packets, as many as needed.
        /// </summary>
        /// <param name="mediaPacket"></param>
        /// <param name="selfSSRC"></param>
        /// <param name="timestamp"></param>
        /// <param name="sequenceNumber"></param>
        /// <returns></returns>
        public List<RTPPacket> CreateRTPPackets(MediaPacket mediaPacket, uint selfSSRC, uint timestamp, ushort sequenceNumber)
        {
            try
            {
                return packetizer.CreateRTPPackets(mediaPacket, selfSSRC, timestamp, sequenceNumber);
            }
            catch (Exception ex)
            {
                // Failures are logged with code 20504 and an empty list is returned instead of
                // throwing.
                LogManager.LogWithCode(logger, 20504, new object[]{ex.Message});
                return new List<RTPPacket>();
            }
        }

        /// <summary>
        /// Creates a multimedia packet from a RTP packet.
        /// </summary>
        /// <param name="rtpPacket"></param>
        /// <returns></returns>
        public MediaPacket CreateMediaPacket(RTPPacket rtpPacket)
        {
            try
            {
                return depacketizer.CreateMediaPacket(rtpPacket);
            }
            catch (Exception ex)
            {
                LogManager.LogWithCode(logger, 20505, new object[]{ex.Message});
                return null;
            }
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="strategy"></param>
        public void SetChannelStrategy(ChannelMediaStrategy strategy)
        {

        }
    }
}
