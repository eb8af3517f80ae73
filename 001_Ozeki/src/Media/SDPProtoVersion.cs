/*
 * Stores the SDP protocol version and prints it as a v= line, so 0 gives "v=0".
 */
namespace Ozeki.Media
{
    /// <summary>
    /// v=&lt;version&gt;, always 0 (RFC 4566).
    /// </summary>
    public class SDPProtoVersion : SDPField
    {
        public int Version { get; private set; }

        public SDPProtoVersion(int version)
        {
            Version = version;
        }

        public override string PrintSDPData()
        {
            return "v=" + Version + "\r\n";
        }
    }
}
