/*
 * Static checks that compare an offer with an answer, channel by channel. Channels are paired by
 * index, and processing stops at the end of the shorter channel list. Compare reports three
 * things: protocol agreement, the codec intersection for each channel, and whether both sides sit
 * on the same kind of network. FilterCodecs builds the same intersection as payload-type mappings.
 * CheckSupportedMediaProtocol decides whether an offered transport fits the local SRTP mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.Media
{
    public static class MediaDescriptionHelper
    {
        /// <summary>
        /// IsMediaProtocolCompatible starts true, and a protocol mismatch on any paired channel
        /// turns it false. IsNetworkCompatible is rewritten per channel, so the last channel
        /// decides it. If one side is local and the other is not, the previous value is left
        /// unchanged.
        /// </summary>
        public static MediaDescriptionCompareResult Compare(MediaDescription offer, MediaDescription answer)
        {
            var result = new MediaDescriptionCompareResult();
            result.IsMediaProtocolCompatible = true;

            var descriptions = new List<List<CodecDescription>>();
            for (int i = 0; i < offer.MediaChannels.Count; i++)
            {
                if (answer.MediaChannels.Count <= i)
                {
                    break;
                }
                var offerChannel = offer.MediaChannels[i];
                var answerChannel = answer.MediaChannels[i];

                if (offerChannel.MediaProtocol != answerChannel.MediaProtocol)
                {
                    result.IsMediaProtocolCompatible = false;
                }

                var codecDescriptions = new List<CodecDescription>();
                // The intersection keeps offer order. An offer codec that equals several answer
                // codecs is added once per match.
                foreach (var offerCodec in offerChannel.SupportedCodecs)
                {
                    foreach (var answerCodec in answerChannel.SupportedCodecs)
                    {
                        if (offerCodec.Equals(answerCodec))
                        {
                            codecDescriptions.Add(offerCodec);
                        }
                    }
                }
                descriptions.Add(codecDescriptions);

                var offerConnection = GetNetworkInfo(offer.Connection, offerChannel);
                var answerConnection = GetNetworkInfo(answer.Connection, answerChannel);

                if (offerConnection == null || answerConnection == null)
                {
                    result.IsNetworkCompatible = false;
                }
                else
                {
                    if (offerConnection.IsLocalNetworkAddress && answerConnection.IsLocalNetworkAddress)
                    {
                        result.IsNetworkCompatible = true;
                    }
                    else if (!offerConnection.IsLocalNetworkAddress && !answerConnection.IsLocalNetworkAddress)
                    {
                        result.IsNetworkCompatible = true;
                    }
                }
            }
            result.SupportedCodecs = descriptions;
            return result;
        }

        /// <summary>
        /// Each FilterCodecInfo records the local and remote payload types for the same codec, so
        /// packets can be mapped between the two numberings. CodecDescription holds the local copy.
        /// </summary>
        public static List<FilterCodecChannelInfo> FilterCodecs(MediaDescription remoteMediaDescription, MediaDescription localMediaDescription)
        {
            var channelInfos = new List<FilterCodecChannelInfo>();

            for (int i = 0; i < remoteMediaDescription.MediaChannels.Count; i++)
            {
                var offerChannel = remoteMediaDescription.MediaChannels[i];
                if (i >= localMediaDescription.MediaChannels.Count)
                {
                    break;
                }

                var answerChannel = localMediaDescription.MediaChannels[i];

                var channelInfo = new FilterCodecChannelInfo(offerChannel.MediaType);
                foreach (var offerCodec in offerChannel.SupportedCodecs)
                {
                    foreach (var answerCodec in answerChannel.SupportedCodecs)
                    {
                        if (offerCodec.Equals(answerCodec))
                        {
                            var filterInfo = new FilterCodecInfo
                                                 {
                                                     LocalPayloadType = answerCodec.CodecPayloadType,
                                                     RemotePayloadType = offerCodec.CodecPayloadType,
                                                     RemoteCodecPayloadType = offerCodec.CodecType,
                                                     CodecDescription = answerCodec
                                                 };
                            channelInfo.Codecs.Add(filterInfo);
                        }
                    }
                }
                channelInfos.Add(channelInfo);
            }
            return channelInfos;
        }

        /// <summary>
        /// The first connection listed on the channel overrides the session connection;
        /// channel.Connections must not be null here. Null is returned when the chosen value is not
        /// a literal IP address, for example a host name.
        /// </summary>
        static NetworkInfo GetNetworkInfo(string sessionConnection, MediaChannelDescription channel)
        {
            string connectionValue = sessionConnection;
            string channelConnectionValue = channel.Connections.FirstOrDefault();
            if (channelConnectionValue != null)
            {
                connectionValue = channelConnectionValue;
            }

            IPAddress ipAddr;
            if (!IPAddress.TryParse(connectionValue, out ipAddr))
            {
                return null;
            }
            return IPAddressExtensions.GetNetworkInformation(ipAddr);
        }

        /// <summary>
        /// RTP_SAVP is accepted unless SRTP is off (None). RTP_AVP is accepted unless SRTP is
        /// forced (Force). Every other protocol is rejected.
        /// </summary>
        public static bool CheckSupportedMediaProtocol(MediaChannelDescription desc, SRTPMode srtpMode)
        {
            if (desc.MediaProtocol == MediaProtocol.RTP_SAVP)
            {
                if (srtpMode == SRTPMode.None)
                {
                    return false;
                }
                return true;
            }
            if (desc.MediaProtocol == MediaProtocol.RTP_AVP)
            {
                if (srtpMode == SRTPMode.Force)
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
