using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki.Media
{
    /// <summary>
    /// Represents the sdp time fields in a sdp packet.
    /// </summary>
    public class SDPTimeData : SDPField
    {
        /// <summary>
        /// Gets or sets the time fields used in this media.
        /// </summary>
        public IEnumerable<SDPTime> TimeFields { get; set; }

        /// <summary>
        /// Gets or sets the zone adjustment.
        /// </summary>
        public ZoneAdjustments ZoneAdjustment { get; set; }

        /// <summary>
        /// TimeFields starts empty rather than null, so printing works before any time is added.
        /// Assigning null later makes PrintSDPData throw.
        /// </summary>
        public SDPTimeData()
        {
            TimeFields = new List<SDPTime>();
        }

        /// <summary>
        /// Output order is time lines first, then the z= line. Each SDPTime supplies its own line
        /// ending.
        /// </summary>
        public override string PrintSDPData()
        {
            StringBuilder sb = new StringBuilder();

            foreach (SDPTime time in TimeFields)
            {
                sb.Append(time.PrintSDPData());
            }

            if (ZoneAdjustment != null)
            {
                sb.Append(ZoneAdjustment.PrintSDPData());
                // ZoneAdjustments.PrintSDPData returns no line terminator of its own, so the CRLF
                // is added here.
                sb.Append("\r\n");
            }

            return sb.ToString();
        }
    }
}
