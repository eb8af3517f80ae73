using Ozeki.Media;
using Ozeki.Common;
using System.Collections.Generic;
using System.IO;
using System;

namespace Ozeki.VoIP
{

    /// <summary>
    /// This class is responsible for creating media packets from MPEG4 RTP packets.
    /// </summary>
    public class MPEG4PacketProvider : IRTPPacketProvider
    {

        /// <summary>
        /// Packetizing is not supported, returns null.
        /// </summary>
        /// <param name="mediaPacket"></param>
        /// <param name="selfSSRC"></param>
        /// <param name="timestamp"></param>
        /// <param name="sequenceNumber"></param>
        /// <returns></returns>
        public List<RTPPacket> CreateRTPPackets(MediaPacket mediaPacket, uint selfSSRC, uint timestamp, ushort sequenceNumber)
        {
            // Sending is not supported; callers get null here, not an empty list.
            return null;
        }

        /// <summary>
        /// Creates media packets from RTP packets recived.
        /// </summary>
        /// <param name="rtpPacket"></param>
        /// <returns></returns>
        public MediaPacket CreateMediaPacket(RTPPacket rtpPacket)
        {
            try
            {
                MediaPacket mediaPacket = null;
                // Header can only be set once.
                if (header == null && !readOnce)
                {
                    // SetChannelStrategy must be called before the first packet arrives, or this
                    // line throws and the packet is dropped after being logged.
                    header = (byte[])_strategy.GetParameter(rtpPacket.PayloadType);
                    readOnce = true;
                    if (header == null)
                    {
                        return null;
                    }
                    frameBuffer.Write(header, 0, header.Length);

                }
                // One frame is ready to be sent when thers a timestamp difference in the RTP packets.
                // Then the frame buffer can be read out and a media packet created.
                if (lastInTs != rtpPacket.Timestamp && frameBuffer.Position != 0)
                {
                    //Read stream to send it as a full media packet since MPEG4 is splitted into RTP packets
                    byte[] frame = new byte[frameBuffer.Position];
                    // Resetting Position without changing the length leaves stale bytes past
                    // Position, but the next read uses only Position as its bound.
                    frameBuffer.Position = 0;
                    frameBuffer.Read(frame, 0, frame.Length);

                    mediaPacket = new MediaPacket(MediaPacketType.MPEG4, frame, rtpPacket.PayloadType, lastInTs);

                    //Position found and stream put to 0
                    frameBuffer.Position = 0;
                }
                //Write rtp payload to stream
                frameBuffer.Write(rtpPacket.Payload, 0, (int)rtpPacket.PayloadLength);

                lastInTs = rtpPacket.Timestamp;

                return mediaPacket;
            }
            catch (Exception ex)
            {
                LogManager.LogWithCode(logger, 20506, new object[]{ex.Message});
                return null;
            }
        }

        /// <summary>
        /// Sets the strategy parameters for this provider.
        /// <see cref="ChannelMediaStrategy"/>
        /// </summary>
        /// <param name="strategy"></param>
        public void SetChannelStrategy(ChannelMediaStrategy strategy)
        {
            _strategy = strategy;
        }

        public MPEG4PacketProvider()
        {
            logger = LogManager.GetLogger("RTP.PacketProviders.MPEG4");
            frameBuffer = new MemoryStream();
        }
        private uint lastInTs;
        private MemoryStream frameBuffer;

        private ILog logger;
        private ChannelMediaStrategy _strategy;
        private byte[] header;
        private bool readOnce;
    }
}
