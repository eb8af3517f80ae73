/*
 * RTP transport with local and remote endpoints, SendPacket for output, a PacketReceived event for
 * input, a Connect that returns a bool, and Close.
 */
using System;

namespace Ozeki.Media
{
  public interface IRTPTransportLayer
  {
    int LocalPort { get; }

    string LocalAddress { get; }

    int RemotePort { get; }

    string RemoteAddress { get; }

    event EventHandler<RTPPacketArgs> PacketReceived;

    void SendPacket(RTPPacket rtpPacket);

    void Close();

    bool Connect(string remoteIpEndPoint, int port);
  }
}
