/*
 * Builds media descriptions for a whole session and for single channels, on both sides of an offer
 * and answer exchange, under a session name that can be set. Offers start from channel
 * descriptions, or from a media type, port, protocol and direction. Answers take the received
 * offer plus a direction, port and SRTP mode, with unicast on by default.
 */
using Ozeki.Common;
using System.Collections.Generic;

namespace Ozeki.Media
{
  public interface IMediaDescriptionFactory
  {
    string SessionName { get; set; }

    MediaDescription GenerateOffer(
      string connection,
      List<MediaChannelDescription> channelDescriptions,
      Origin origin,
      bool unicast = true);

    MediaChannelDescription GenerateUnicastChannelOffer(
      MediaType mediaType,
      int port,
      MediaProtocol protocol,
      CommunicationMode commMode);

    MediaDescription GenerateAnswer(
      string connection,
      Origin origin,
      MediaDescription offer,
      bool unicast = true);

    MediaChannelDescription GenerateChannelAnswer(
      MediaChannelDescription offer,
      CommunicationMode cm,
      int port,
      SRTPMode srtpMode,
      bool unicast = true,
      bool withRtcpAttributes = false);

    MediaDescription CreateLocalMediaDescription(
      string connection,
      Origin origin,
      List<MediaChannelDescription> mediaStreams,
      bool unicast = true);
  }
}
