/*
 * Accepts RTP packets through Put, raises PacketReceived, and can be reset.
 */
namespace Ozeki.VoIP
{
    using System;
    using Ozeki.Media;

    internal interface IRTPSequencer
    {
        event EventHandler<RTPPacketArgs> PacketReceived;

        void Put(RTPPacketArgs packet);

        void Reset();
    }
}
