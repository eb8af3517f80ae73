// Stand-in for the Android API: Android.Net.NetworkCapabilities.
namespace Android.Net
{
    public class NetworkCapabilities : Java.Lang.Object
    {
        internal NetworkCapabilities(Network network)
        {
            long bitsPerSecond = network.Interface?.Speed ?? 0;
            LinkDownstreamBandwidthKbps = bitsPerSecond > 0 ? (int)System.Math.Min(int.MaxValue, bitsPerSecond / 1000) : 0;
        }

        /// <summary>
        /// The speed of the machine's interface, 0 when it reports none.
        /// </summary>
        public int LinkDownstreamBandwidthKbps { get; }
    }
}
