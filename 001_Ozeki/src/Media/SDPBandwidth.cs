namespace Ozeki.Media
{
    /// <summary>
    /// This optional field denotes the proposed bandwidth to be used by the session or media.
    /// </summary>
    /// <see cref="http://tools.ietf.org/html/rfc4566#section-5.8"/>
    /// <see cref="http://www.ietf.org/rfc/rfc3890.txt"/>
    public class SDPBandwidth : SDPField
    {
        /// <summary>
        /// Gets the bandwidth type.
        /// </summary>
        public BandwidthType BandwidthType { get; private set; }

        /// <summary>
        /// Gets the bandwidth in kilobits per second.
        /// </summary>
        public int Bandwidth { get; private set; }
        
        public SDPBandwidth()
        {
        }

        public SDPBandwidth(BandwidthType bwType, int kilobitsPerSec)
        {
            this.BandwidthType = bwType;
            Bandwidth = kilobitsPerSec;
        }

        public override string PrintSDPData()
        {
            // The type prints through the enum's ToString, so the enum member names must match the
            // wire tokens.
            return "b=" + BandwidthType.ToString() + ":" + Bandwidth.ToString() + "\r\n";
        }
    }
}
