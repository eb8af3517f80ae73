/*
 * Compares 16-bit RTP sequence numbers with wraparound, returning the signed shortest distance
 * from y to x.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    public class SequenceComparer : IComparer<UInt16>
    {
        public Int32 Compare(UInt16 x, UInt16 y)
        {
            return Distance(x, y);
        }
        private Int32 Distance(UInt16 x, UInt16 y)
        {
            Int32 distance = x - y;
            Boolean lt = distance < 0;
            distance = Math.Abs(distance);
            // For example, x=2 and y=65534 give -65532, which wraps to 4 with the sign flipped, so
            // 2 sorts after 65534.
            if (distance > UInt16.MaxValue / 2)
            {
                distance = UInt16.MaxValue + 1 - distance;
                lt = !lt;
            }
            return distance * (lt ? -1 : 1);
        }
    }
}
