/*
 * Counts bytes added from any thread and, on each Set, raises Elapsed with the kilobits since the
 * previous Set and the running kilobits per Set, then starts a new interval. Figures are per
 * second only if Set runs once a second.
 */
using System;
using Ozeki.Common;

namespace Ozeki.Network
{
    public class ByteCounterEventArgs : EventArgs
    {
        public double KBitsPerSec { get; set; }
        public double AverageKBitsPerSec { get; set; }
    }

    public class DataCounter
    {
        private object _sync;

        private int _resetCount;
        private int _bytesCount;

        private int _totalBytesCount;

        public DataCounter()
        {
            _sync = new object();
            _bytesCount = 0;
            _resetCount = 0;
        }

        public event EventHandler<ByteCounterEventArgs> Elapsed;

        public void Add(int dataLength)
        {
            lock (_sync)
            {
                _bytesCount += dataLength;
                _totalBytesCount += dataLength; 
            }
        }

        public void Set()
        {
            lock (_sync)
            {
                // Incremented before OnElapsed so the average divides by all Set calls so far,
                // including this one, and never by zero.
                _resetCount++;

                OnElapsed();

                _bytesCount = 0;
            }
        }

        private void OnElapsed()
        {
            double averageKBitsCount = GetAverageKBits();
            double KBitsCount = GetKBitsCount();

            // An empty interval raises no event but still counts in the divisor: Add(1250), Set,
            // Set, Add(2500), Set makes the third call report 20 current and 30/3 = 10 average.
            if (_bytesCount == 0)
            {
                return;
            }

            EventHandler<ByteCounterEventArgs> e = Elapsed;
            if (e != null)
            {
                var args = new ByteCounterEventArgs();
                args.AverageKBitsPerSec = averageKBitsCount;
                args.KBitsPerSec = KBitsCount;
                e(this, args);
            }
        }

        private double GetKBitsCount()
        {
            return ConvertToKBitPerSec(_bytesCount);
        }

        private double GetAverageKBits()
        {
            return ConvertToKBitPerSec(_totalBytesCount) / _resetCount;
        }

        private double ConvertToKBitPerSec(int byteCount)
        {
            // 1250 bytes gives 10000 bits, which is 10.0 kbit. The multiplication is done in double,
            // so it cannot overflow.
            return (byteCount * 8.0) / 1000.0;
        }
    }
}
