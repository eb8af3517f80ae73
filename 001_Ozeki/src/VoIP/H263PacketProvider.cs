using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// H263PacketProvider is needed for the sdk to make the data into H263 and RTP packets, which can be sent over the
    /// network for H263 link.
    /// </summary>
    public class H263PacketProvider : IRTPPacketProvider
    {
        private H263Packetizer packetizer;
        private H263Depacketizer depacketizer;
        private ILog logger;

        public H263PacketProvider()
        {
            this.packetizer = new H263Packetizer();
            this.depacketizer = new H263Depacketizer();
            this.logger = LogManager.GetLogger("RTP.PacketProviders.H263");
        }

        /// <summary>
        /// Encapsulates H263 data into H263 packet, and then into RTP packets, as many as needed.
        /// </summary>
        /// <param name="mediaPacket"></param>
        /// <param name="selfSSRC"></param>
        /// <param name="timeStamp"></param>
        /// <param name="sequenceNumber"></param>
        /// <returns></returns>
        public List<RTPPacket> CreateRTPPackets(MediaPacket mediaPacket, uint selfSSRC, uint timeStamp, ushort sequenceNumber)
        {
            // Exceptions are logged with code 20502 and an empty list is returned, so a bad frame
            // only drops that frame.
            try
            {
                return packetizer.CreateRTPPackets(mediaPacket, selfSSRC, timeStamp, sequenceNumber);
            }
            catch (Exception ex)
            {
                LogManager.LogWithCode(logger, 20502, new object[]{ex.Message});
            }

            return new List<RTPPacket>();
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
                // Null is returned both on error and while a frame is still incomplete.
                LogManager.LogWithCode(logger, 20503, new object[]{ex.Message});
            }

            return null;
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
