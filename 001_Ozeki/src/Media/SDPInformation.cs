namespace Ozeki.Media
{
    /// <summary>
    /// This optional field provides information about the session or media.
    /// </summary>
    /// <example>
    /// i=This is a sample information field.
    /// </example>
    /// <see cref="http://tools.ietf.org/html/rfc4566#section-5.4"/>
    /// <see cref="http://www.ietf.org/rfc/rfc3890.txt"/>
    public class SDPInformation : SDPField, ISDPPacketDataPrinter
    {
        /// <summary>
        /// Gets the information.
        /// </summary>
        public string Information { get; private set; }

        /// <summary>
        /// Gets the used charset for the information.
        /// </summary>
        public object Charset { get; private set; }

        public SDPInformation()
        {
        }

        /// <summary>
        /// Charset is stored but never used when printing.
        /// </summary>
        public SDPInformation(string info, object charset)
        {
            Charset = charset;
            Information = info;
        }

        public SDPInformation(string info)
        {
            Charset = null;
            Information = info;
        }

        public override string PrintSDPData()
        {
            return "i=" + Information + "\r\n";
        }
    }
}
