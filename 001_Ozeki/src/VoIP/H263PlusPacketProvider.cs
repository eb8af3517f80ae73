/*
 * Exposes H.263+ packetizing and depacketizing through IRTPPacketProvider by delegating to an
 * H263PlusPacketizer and an H263PlusDepacketizer created with the provider. Exceptions from either
 * are logged under code 20500 or 20501 and turned into an empty list or null instead of reaching
 * the caller. SetChannelStrategy has no effect.
 */
using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    public class H263PlusPacketProvider : IRTPPacketProvider
    {
        /// <summary>
        /// Packetizes the given media packet.
        /// </summary>
        /// <param name="mediaPacket"></param>
        /// <param name="selfSSRC"></param>
        /// <param name="timeStamp"></param>
        /// <param name="sequenceNumber"></param>
        /// <returns></returns>
        public List<RTPPacket> CreateRTPPackets(MediaPacket mediaPacket, uint selfSSRC, uint timeStamp, ushort sequenceNumber)

        {
            try
            {
                // On failure the caller gets an empty list, not null, so it can loop over the
                // result without a check.
                return packetizer.CreateRTPPackets(mediaPacket, selfSSRC, timeStamp, sequenceNumber);
            }
            catch (Exception ex)
            {
                LogManager.LogWithCode(logger, 20500, new object[]{ex.Message});
                return new List<RTPPacket>();
            }
        }

        /// <summary>
        /// Creates a new media packet from rtp packet
        /// </summary>
        /// <param name="rtpPacket"></param>
        /// <returns></returns>
        public MediaPacket CreateMediaPacket(RTPPacket rtpPacket)
        {
            try
            {
                // Null comes back both on failure and whenever the depacketizer itself returns
                // null.
                return depacketizer.CreateMediaPacket(rtpPacket);
            }
            catch (Exception ex)
            {
                LogManager.LogWithCode(logger, 20501, new object[]{ex.Message});
                return null;
            }
        }

        /// <summary>
        /// Does nothing
        /// </summary>
        /// <param name="strategy"></param>
        public void SetChannelStrategy(ChannelMediaStrategy strategy)
        {

        }

        public H263PlusPacketProvider()
        {
            this.packetizer = new H263PlusPacketizer();
            this.depacketizer = new H263PlusDepacketizer();
            this.logger = LogManager.GetLogger("RTP.PacketProviders.H263Plus");
        }
        
        /// <summary>
        /// Each provider gets its own packetizer and depacketizer, so any state they keep belongs
        /// to this provider alone.
        /// </summary>
        private H263PlusPacketizer packetizer;
        private H263PlusDepacketizer depacketizer;
        private ILog logger;
    }
}
