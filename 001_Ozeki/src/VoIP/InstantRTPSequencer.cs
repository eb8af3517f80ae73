/*
 * Passes each RTP packet straight through. Put raises PacketReceived at once, with no buffering or
 * reordering, so Reset has nothing to clear.
 */
namespace Ozeki.VoIP
{
    using System;
	using Ozeki.Media;

    internal class InstantRTPSequencer : IRTPSequencer
    {
        public event EventHandler<RTPPacketArgs> PacketReceived;

        private void OnPacketReceived(RTPPacketArgs packet)
        {
            var handler = PacketReceived;
            if (handler != null)
                handler(this, packet);
        }

        public void Put(RTPPacketArgs packet)
        {
            OnPacketReceived(packet);
        }

        public void Reset()
        {

        }
    }
}
