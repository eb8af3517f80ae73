/*
 * Stores an SDP repeat line: an interval, an active duration, and the offsets added with
 * AddOffset. Each value is a TypedTime that prints its own text.
 */
using System.Collections.Generic;
using System.Text;

namespace Ozeki.Media
{
    /// <summary>
    /// r=&lt;repeat interval&gt; &lt;active duration&gt; &lt;offsets from start-time&gt;
    /// </summary>
    public class SDPRepeated : SDPField
    {
        public TypedTime Interval { get; private set; }

        public TypedTime Duration { get; private set; }

        public List<TypedTime> Offsets { get; private set; }

        public SDPRepeated(TypedTime interval, TypedTime duration)
        {
            Interval = interval;
            Duration = duration;
            Offsets = new List<TypedTime>();
        }

        public void AddOffset(TypedTime offset)
        {
            Offsets.Add(offset);
        }

        public override string PrintSDPData()
        {
            var sb = new StringBuilder();
            // Interval and Duration must not be null, since each one is asked to print itself. The
            // offsets follow in the order they were added, each after a space.
            sb.Append("r=").Append(Interval.PrintSDPData()).Append(' ').Append(Duration.PrintSDPData());
            foreach (var offset in Offsets)
                sb.Append(' ').Append(offset.PrintSDPData());
            sb.Append("\r\n");
            return sb.ToString();
        }
    }
}
