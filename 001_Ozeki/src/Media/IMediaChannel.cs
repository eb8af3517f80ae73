/*
 * Contract for one media channel, bound to a local and a remote address and port, that carries
 * media over a replaceable RTP transport layer. Outgoing data goes through SendMediaData and
 * SendRTPEvent. Received data, encoder changes and timeouts arrive as events. Codec handling is
 * set through a media strategy, a default payload order, the channel config and crypto parameters,
 * and Close ends the channel.
 */
using Ozeki.Common;
using System;
using System.Collections.Generic;

namespace Ozeki.Media
{
  public interface IMediaChannel
  {
    int ChannelID { get; }

    MediaType MediaType { get; }

    int LocalPort { get; }

    string LocalAddress { get; }

    string RemoteAddress { get; }

    string RemoteRtspServerAddress { get; set; }

    int RemotePort { get; }

    MediaChannelConfig CodecConfig { get; set; }

    IRTPTransportLayer TransportLayer { get; set; }

    event EventHandler<MediaDataReceivedEventArgs> MediaDataReceived;

    event EventHandler<PayloadTypeChangedEventArgs> EncoderChanged;

    event EventHandler<MediaDataTimedOutEventArgs> MediaDataTimedOut;

    void SendMediaData(MediaData mediaData);

    void SendRTPEvent(int payloadType, AudioData audioData);

    void Close();

    void ConnectToRemoteHost(string address, int port, MediaChannelDescription dummySourceDesc);

    void SetMediaStrategy(ChannelMediaStrategy mediaStrategy);

    void SetCryptoParameters(
      CryptoDescription localParameter,
      CryptoDescription remoteParamater);

    void SetDefaultPayloadTypes(List<CodecPayloadType> codecOrder);

    bool SetChannelConfig(MediaChannelConfig config);

    void SetRtcpInfo(RtcpInfo rtcpInfo);

    bool CheckDecodeRequired(ICollection<IEnumerable<AudioType>> audioTypes);

    bool CheckDecodeRequired(ICollection<IEnumerable<VideoType>> videoTypes);
  }
}
