namespace Ozeki.VoIP
{
    using Ozeki.Network;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Describe RTCP compound packet. 
    /// </summary>
    internal class RTCPCompoundPacket : IPacket
    {
        /// <summary>
        /// Holds RTCP packets. 
        /// </summary>
        private readonly List<RTCPPacket> packets = new List<RTCPPacket>();

        // Holds consolidated data.
        byte[] buffer;

        /// <summary>
        /// Return the binary data of a RTCP compound packet object.
        /// </summary>
        public byte[] Bytes => buffer ?? (buffer = GetDataBytes());

        /// <summary>
        /// Add a packet to the packets list. 
        /// </summary>
        /// <param name="packet"></param>
        public void AddPacket(RTCPPacket packet)
        {
            packets.Add(packet);
        }

        /// <summary>
        /// Find a spacific RTCP packet from the packets list. 
        /// </summary>
        /// <param name="type">Type of the RTCP packet we want to find. </param>
        /// <returns></returns>
        public RTCPPacket FindPacket(RTCPPacketType type)
        {
            try
            {
                // First throws on no match; the catch turns that into a null result.
                return packets.Where(e => e.GetPachetType == type).First();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Serialize the RTCP packets list to a binary array.
        /// </summary>
        /// <returns>Array of byte</returns>
        public byte[] GetDataBytes()
        {
            // Holder for our data.
            var data = new byte[0];

            // Serialize.
            foreach (var packet in packets)
            {
                var bytes = packet.GetDataByte();
                int index = data.Length;
                Array.Resize(ref data, data.Length + bytes.Length);
                // Later packets are copied whole, directly after the data already written.
                if (index == 0)
                    Array.Copy(bytes, 0, data, 0, bytes.Length);
                else
                    Array.Copy(bytes, 0, data, index, bytes.Length);
            }

            return data;
        }

        /// <summary>
        /// Parse RTCP packet type SR, RE, and SDES.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="ssrc"></param>
        public static RTCPPacket[] GetPackets(byte[] data, uint ssrc)
        {
            var result = new Queue<RTCPPacket>();
            try
            {
                bool end = true;
                // Stops on an empty buffer, a version other than 2, an unknown type or the end of
                // the data.
                while (end && data.Count() > 0)
                {
                    // Analise RTCP packet payload.
                    uint packet = RTCPPacket.Row(data, 0);

                    // Check the packet version. 
                    if (((packet >> 30) & 0x03) != 2)
                    {
                        end = false;
                        continue;
                    }

                    // Get the payload type. 
                    uint p = ((packet >> 16) & 0xFF);
                    // Get the lenght of the current packet. 
                    uint length = ((packet & 0xFFFF) + 1) * 4;
                    // The length is clamped to the buffer, so a truncated packet is parsed from
                    // whatever bytes remain.
                    if (length > data.Count())
                        length = Convert.ToUInt32(data.Count());

                    // Parse different packet types.
                    switch (p)
                    {
                        case 200: // Sender report
                            {
                                // Check the SSRC value.
                                if (ssrc == 0)
                                    ssrc = RTCPPacket.Row(data, 2);
                                if (ssrc == RTCPPacket.Row(data, 2))
                                {
                                    // Parse SR packet. 
                                    byte[] reportData = new byte[length];
                                    Array.Copy(data, reportData, length);
                                    result.Enqueue(RTCPPacketSR.Parse(reportData));

                                    // We have a packet in the compound let's try to parse it. 
                                    if ((data.Length - length) > 0)
                                    {
                                        var d = new byte[data.Length - length];
                                        Array.Copy(data, reportData.Length, d, 0, d.Length);
                                        data = d;
                                    }
                                    else
                                        end = false;
                                }
                                else
                                    end = false;
                            }
                            break;
                        case 201: // Receiver report
                            {
                                // Parse RR RTCP packet. 
                                byte[] receiverData = new byte[length];
                                Array.Copy(data, receiverData, length);
                                result.Enqueue(RTCPPacketRR.Parse(receiverData));
                                // We have a packet in the compound let's try to parse it. 
                                if ((data.Length - length) > 0)
                                {
                                    var d = new byte[data.Length - length];
                                    Array.Copy(data, receiverData.Length, d, 0, d.Length);
                                    data = d;
                                }
                                else
                                    end = false;
                            }
                            break;
                        case 202: // Source description
                            {
                                // Parse SDES RTCP packet.
                                byte[] sdesData = new byte[length];
                                Array.Copy(data, sdesData, length);
                                result.Enqueue(RTCPPacketSDES.Parse(sdesData));
                                // We have a packet in the compound let's try to parse it. 
                                if ((data.Length - length) > 0)
                                {
                                    var d = new byte[data.Length - length];
                                    Array.Copy(data, sdesData.Length, d, 0, d.Length);
                                    data = d;
                                }
                                else
                                    end = false;
                            }
                            break;
                        default:
                            end = false;
                            break;
                    }
                }

                return result.ToArray();

            }
            catch (Exception)
            {
                // Any parse error returns the packets decoded so far instead of throwing.
                return result.ToArray();
            }

        }
    }


}
