/*
 * Builds an SDP media line from a media type, port, optional port count and protocol. The formats
 * are added with AddFmt and printed in the order they were added.
 */
using System.Collections.Generic;
using System.Text;

namespace Ozeki.Media
{
    /// <summary>
    /// m=&lt;media&gt; &lt;port&gt;[/&lt;number of ports&gt;] &lt;proto&gt; &lt;fmt&gt; ...
    /// </summary>
    public class SDPMedia : SDPField
    {
        public string MediaTypeString { get; private set; }

        /// <summary>
        /// Worked out again from MediaTypeString on every read, so it follows the string exactly as
        /// it was given.
        /// </summary>
        public SDPMediaType MediaType
        {
            get { return SDPMediaTypeEx.FromString(MediaTypeString); }
        }

        public string MediaProtocolString { get; private set; }

        public uint Port { get; private set; }

        /// <summary>
        /// 0 when the line gives no number of ports.
        /// </summary>
        public uint NumberOfPorts { get; private set; }

        /// <summary>
        /// The media formats, for RTP the payload type numbers.
        /// </summary>
        public List<string> Fmt { get; private set; }

        public SDPMedia(string mediaType, string protocol, uint port, uint numberOfPorts)
        {
            MediaTypeString = mediaType;
            MediaProtocolString = protocol;
            Port = port;
            NumberOfPorts = numberOfPorts;
            Fmt = new List<string>();
        }

        public void AddFmt(string fmt)
        {
            Fmt.Add(fmt);
        }

        public override string PrintSDPData()
        {
            var sb = new StringBuilder();
            sb.Append("m=").Append(MediaTypeString).Append(' ').Append(Port);
            // The port count appears only when it is above zero. For example, audio, port 49170,
            // count 2, protocol RTP/AVP and formats 0 and 8 give "m=audio 49170/2 RTP/AVP 0 8".
            if (NumberOfPorts > 0)
                sb.Append('/').Append(NumberOfPorts);
            sb.Append(' ').Append(MediaProtocolString);
            // Each format is printed after a space. With no formats, the line ends right after the
            // protocol.
            foreach (var fmt in Fmt)
                sb.Append(' ').Append(fmt);
            sb.Append("\r\n");
            return sb.ToString();
        }
    }
}
