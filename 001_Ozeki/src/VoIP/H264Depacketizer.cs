/*
 * Reassembles H.264 data from RTP packets by gathering payloads with the same timestamp into one
 * H264Packet. Once that packet reports itself complete, the method returns a MediaPacket and
 * gathering restarts. Completion is decided by H264Packet, not by the marker bit. A completed
 * packet holding aggregated units becomes a MediaPacket with no payload of its own and one child
 * per unit. A lock guards the shared pending packet, and any exception ends the call with null.
 */
using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// http://tools.ietf.org/html/rfc6184
    /// </summary>
    class H264Depacketizer
    {
        private object sync;
        private H264Packet h264Packet;
        
        public H264Depacketizer()
        {
            sync = new object();
        }

        public MediaPacket CreateMediaPacket(RTPPacket rtpPacket)
        {
            lock (sync)
            {
                try
                {
                    if (rtpPacket.Payload.Length == 0)
                    {
                        return null;
                    }

                    // A new timestamp discards any unfinished group and starts over with this
                    // payload.
                    if (h264Packet == null || h264Packet.TimeStamp != rtpPacket.Timestamp)
                    {
                        h264Packet = new H264Packet(rtpPacket.Timestamp, rtpPacket.Payload);
                    }
                    else
                    {
                        h264Packet.Add(new H264Packet(rtpPacket.Timestamp, rtpPacket.Payload));
                    }

                    // If the data is complete, it can be taken out and sent as a MediaPacket, and the h264Packet can be reused.
                    // Otherwise MediaPacket creation has to wait.
                    if (h264Packet.IsCompleted)
                    {
                        MediaPacket mediaPacket = null;

                        if (h264Packet.AggregatedNalUnites == null)
                        {
                            mediaPacket = new MediaPacket(MediaPacketType.H264, h264Packet.CompletedPacket, rtpPacket.PayloadType, rtpPacket.Timestamp);
                        }
                        else
                        {
                            // Each child keeps the timestamp of its own unit, while the parent
                            // carries the RTP packet's timestamp.
                            mediaPacket = new MediaPacket(MediaPacketType.H264, null, rtpPacket.PayloadType, rtpPacket.Timestamp);
                            mediaPacket.AggregatedMediaPackets = new List<MediaPacket>();

                            foreach (var item in h264Packet.AggregatedNalUnites)
                            {
                                mediaPacket.AggregatedMediaPackets.Add(new MediaPacket(MediaPacketType.H264, item.CompletedPacket, rtpPacket.PayloadType, item.TimeStamp));
                            }
                        }
                        // Cleared so the next packet starts a new group, even if it repeats this
                        // timestamp.
                        h264Packet = null;
                        return mediaPacket;
                    }

                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
}
