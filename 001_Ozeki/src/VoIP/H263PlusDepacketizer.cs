/*
 * Collects RTP payloads into one H.263+ media packet, keyed by RTP timestamp. Each call works
 * under a lock. It starts a new H263PlusPacket when the timestamp changes, or else adds the
 * payload to the current one. It returns null until a packet with the marker bit set arrives. It
 * then returns the completed packet and clears the state for the next frame.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class H263PlusDepacketizer
    {
        #region Private constants

        const uint isMarked = 0x000001;

        #endregion

        #region Private fields

        private object sync;

        private H263PlusPacket h263PlusPacket;
        #endregion

        #region Constructors

        public H263PlusDepacketizer()
        {
            sync = new object();
        }

        #endregion

        #region Public methods

        public MediaPacket CreateMediaPacket(RTPPacket rtpPacket)
        {
            lock (sync)
            {
                // Empty payloads are dropped without touching any partial frame.
                if (rtpPacket.Payload.Length == 0)
                    return null;
                // A new timestamp throws away any unfinished frame, so a lost marker packet never
                // mixes two frames.
                if (h263PlusPacket == null || h263PlusPacket.Timestamp != rtpPacket.Timestamp)
                    h263PlusPacket = new H263PlusPacket(rtpPacket.Timestamp, rtpPacket.Payload);
                else
                    h263PlusPacket.Add(new H263PlusPacket(rtpPacket.Timestamp, rtpPacket.Payload));
                if (rtpPacket.Marker == isMarked)
                {
                    MediaPacket p = new MediaPacket(
                        MediaPacketType.H263Plus,
                        h263PlusPacket.CompletedPacket,
                        rtpPacket.PayloadType,
                        rtpPacket.Timestamp
                    );
                    // Clearing here makes the next call start a fresh frame even if the timestamp
                    // repeats.
                    h263PlusPacket = null;
                    return p;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion
    }
}
