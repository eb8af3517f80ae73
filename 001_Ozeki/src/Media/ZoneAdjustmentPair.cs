namespace Ozeki.Media
{
    /// <summary>
    /// One adjustment entry of a z= line: a time value paired with an offset.
    /// </summary>
    public class ZoneAdjustmentPair
    {
        /// <summary>
        /// Gets the time in NTP format.
        /// </summary>
        public ulong Time { get; private set; }

        /// <summary>
        /// Gets the typed time.
        /// </summary>
        public TypedTime TypedTime { get; private set; }

        public ZoneAdjustmentPair(ulong time, TypedTime typedTime)
        {
            Time = time;
            TypedTime = typedTime;
        }
    }
}
