namespace Ozeki.Media
{
    /// <summary>
    /// One telephone event as carried in RTP (RFC 4733 2.3, formerly RFC 2833).
    /// </summary>
    public class InternalDtmfSignal
    {
        private readonly int _signal;
        private readonly bool _end;
        private readonly int _volume;
        private readonly int _duration;

        /// <summary>
        /// The volume is the power level in -dBm0 (0-63) and the duration is in timestamp units.
        /// </summary>
        public InternalDtmfSignal(int signal, bool end, int volume, int duration)
        {
            _signal = signal;
            _end = end;
            _volume = volume;
            _duration = duration;
        }

        /// <summary>
        /// The 4-byte payload: event, E bit with the reserved bit and 6-bit volume, then the
        /// 16-bit duration in network order. For example event 5, end, volume 10, duration 480 gives
        /// 05 8A 01 E0.
        /// </summary>
        public byte[] Encode()
        {
            return new byte[]
            {
                (byte)_signal,
                (byte)((_end ? 0x80 : 0) | (_volume & 0x3F)),
                (byte)(_duration >> 8),
                (byte)_duration,
            };
        }
    }
}
