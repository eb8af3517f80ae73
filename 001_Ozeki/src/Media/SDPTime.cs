namespace Ozeki.Media
{
    /// <summary>
    /// t=&lt;start time&gt; &lt;stop time&gt; in NTP seconds; 0 0 means an unbounded session.
    /// </summary>
    public class SDPTime : SDPField
    {
        public ulong StartTime { get; private set; }

        public ulong StopTime { get; private set; }

        public SDPTime(ulong startTime, ulong stopTime)
        {
            StartTime = startTime;
            StopTime = stopTime;
        }

        public override string PrintSDPData()
        {
            return "t=" + StartTime + " " + StopTime + "\r\n";
        }
    }
}
