/*
 * Represents the sent-protocol part of a Via header, a protocol name, version and transport. It
 * renders them joined by slashes, clones them and compares all three. The transport renders
 * through its own token.
 */
using System;
using System.Text;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Via field part (ex. "SIP/2.0/UDP host:5060"), &lt;protocol-name&gt;:&quot;/&quot;&lt;protocol-version&gt;:&quot;/&quot;&lt;transport&gt;
    /// </summary>
    public class SendProtocol : ISIPMessagePart, ISIPCloneable<SendProtocol>
    {
        /// <summary>
        /// 
        /// </summary>
        public string ProtocolName { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public string ProtocolVersion { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public Transport Transport { get; private set; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pn"></param>
        /// <param name="pv"></param>
        /// <param name="t"></param>
        public SendProtocol(string pn, string pv, Transport t)
        {
            // The values are stored without validation; null name or version strings would make
            // Equals throw.
            ProtocolName = pn;
            ProtocolVersion = pv;
            Transport = t;
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string SIPStringPart()
        {
            // The three parts are joined by "/"; for example, "SIP", "2.0" and a UDP transport
            // produce "SIP/2.0/UDP".
            var sb = new StringBuilder();
            sb.Append(ProtocolName);
            sb.Append("/");
            sb.Append(ProtocolVersion);
            sb.Append("/");
            sb.Append(Transport.SIPStringPart());
            return sb.ToString();
        }

        /// <summary>
        /// Rekurziv másoló.
        /// </summary>
        /// <returns></returns>
        public SendProtocol SIPClone()
        {
            // The strings and the Transport instance are reused by reference; Transport exposes
            // only private setters.
            return new SendProtocol(ProtocolName, ProtocolVersion, Transport);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            SendProtocol sp = obj as SendProtocol;
            if (sp == null)
            {
                return false;
            }

            // Name, version and transport must all match, and the strings are compared with
            // string.Equals, which is ordinal and case-sensitive.
            if (!ProtocolName.Equals(sp.ProtocolName))
            {
                return false;
            }

            if (!ProtocolVersion.Equals(sp.ProtocolVersion))
            {
                return false;
            }

            // Transport equality compares both its TransportType and its token.
            if (!Transport.Equals(sp.Transport))
            {
                return false;
            }

            return true;
        }
    }
}
