using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki.Media
{
    /// <summary>
    /// Represents the zone adjustment in a sdp packet.
    /// </summary>
    public class ZoneAdjustments : ISDPPacketDataPrinter
    {
        /// <summary>
        /// Gets adjustment time and type pairs.
        /// </summary>
        public List<ZoneAdjustmentPair> TimePairs { get; private set; }

        public ZoneAdjustments(ZoneAdjustmentPair time) : this(time, null)
        {
        }

        /// <summary>
        /// The first pair is mandatory and always comes first; any further pairs follow in the
        /// given order. A null sequence adds nothing more.
        /// </summary>
        public ZoneAdjustments(ZoneAdjustmentPair time, IEnumerable<ZoneAdjustmentPair> timePairs)
        {
            TimePairs = new List<ZoneAdjustmentPair>();
            TimePairs.Add(time);

            if(timePairs != null)
            {
                TimePairs.AddRange(timePairs);
            }
        }

        /// <summary>
        /// Produces "z=" followed by each pair as "&lt;time&gt; &lt;offset&gt;", with no CRLF at
        /// the end. Consecutive pairs are separated by a single space, e.g. "z=100 1h 200 -1h".
        /// </summary>
        public string PrintSDPData()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("z=");

            foreach (var timePair in TimePairs)
            {
                if (sb.Length > 2)
                    sb.Append(' ');
                sb.Append(timePair.Time);
                sb.Append(' ');
                sb.Append(timePair.TypedTime.PrintSDPData());
            }

            return sb.ToString();
        }
    }
}
