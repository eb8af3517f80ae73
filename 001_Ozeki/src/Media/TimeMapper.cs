namespace Ozeki.Media
{
    /// <summary>
    /// Maps elapsed milliseconds to media time stamps of the given clock rate (ticks per
    /// second), starting from startTime. For example at 8000 Hz, 20 ms advance the stamp by 160.
    /// </summary>
    public class TimeMapper
    {
        private readonly int _clockRate;
        private readonly uint _startTime;
        private long _externalTime;

        public TimeMapper(int clockRate, uint startTime = 0)
        {
            _clockRate = clockRate;
            _startTime = startTime;
        }

        /// <summary>
        /// Moves the media time on by the given milliseconds.
        /// </summary>
        public void IncrementExternalTime(int milliseconds)
        {
            _externalTime += milliseconds;
        }

        /// <summary>
        /// The media time stamp; it wraps around at 2^32 like an RTP time stamp.
        /// </summary>
        public uint SystemTime
        {
            get { return unchecked(_startTime + (uint)(_externalTime * _clockRate / 1000)); }
        }
    }
}
