using System;
using System.Diagnostics;

namespace Ozeki.Common
{
    /// <summary>
    /// Ties the high-resolution counter to the system time.
    /// </summary>
    public static class Clock
    {
        private static readonly object _sync = new object();
        private static DateTime _baseTime = DateTime.Now;
        private static long _baseTimestamp = Stopwatch.GetTimestamp();

        /// <summary>
        /// Takes the current system time and counter value as the new common base.
        /// </summary>
        public static void Calibrate()
        {
            lock (_sync)
            {
                _baseTime = DateTime.Now;
                _baseTimestamp = Stopwatch.GetTimestamp();
            }
        }
    }
}
