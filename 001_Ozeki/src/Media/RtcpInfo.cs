/*
 * Collects RTCP details from a list of SDP session attributes: the RTCP port and address, whether
 * RTCP is multiplexed, and the SSRC and its cname. Attribute names are matched case-insensitively,
 * unknown attributes are ignored, and a later matching attribute overwrites earlier values.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Ozeki.Media
{
    public class RtcpInfo
    {
        /// <summary>
        /// Stays -1 when no rtcp attribute has a numeric first token.
        /// </summary>
        public int Port = -1;
        public System.Net.IPEndPoint IpAddress;
        public bool IsMultiplexed;
        public string Ssrc;
        public string Cname;

        public static RtcpInfo Parse(List<SessionAttribute> attributes)
        {
            var info = new RtcpInfo();
            foreach (var attribute in attributes)
            {
                var key = attribute.Name.ToLower();
                switch (key)
                {
                    case "rtcp":
                        // The value is read as a port followed by optional network type, address
                        // type and address tokens. Only the fourth token is parsed as the address,
                        // and IPEndPoint.TryParse on a bare address gives port 0.
                        var items = attribute.Value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        if (items.Length >= 1)
                        {
                            int port;
                            if (int.TryParse(items[0], out port))
                            {
                                info.Port = port;
                            }
                        }
                        if (items.Length >= 4)
                        {
                            System.Net.IPEndPoint ip;
                            if (System.Net.IPEndPoint.TryParse(items[3], out ip))
                            {
                                info.IpAddress = ip;
                            }
                        }
                        break;
                    case "rtcp-mux":
                        info.IsMultiplexed = true;
                        break;
                    case "ssrc":
                        // For "1234 cname:abc", Ssrc becomes "1234" and Cname becomes "abc". The
                        // cname prefix is matched case-insensitively.
                        var values = attribute.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (values.Length > 0)
                        {
                            info.Ssrc = values[0];
                        }
                        foreach (var value in values)
                        {
                            //cname:RWSkkBLqCDU0slHn
                            if (value.ToLowerInvariant().StartsWith("cname:"))
                            {
                                info.Cname = value.Substring("cname:".Length);
                            }
                        }
                        break;
                }
            }
            return info;
        }
    }
}
