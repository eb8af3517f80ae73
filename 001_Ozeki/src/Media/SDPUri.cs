/*
 * Stores a URI and prints it as one u= line ending in CRLF.
 */
namespace Ozeki.Media
{
    /// <summary>
    /// u=&lt;uri&gt;
    /// </summary>
    public class SDPUri : SDPField
    {
        public string Uri { get; private set; }

        public SDPUri(string uri)
        {
            Uri = uri;
        }

        public override string PrintSDPData()
        {
            return "u=" + Uri + "\r\n";
        }
    }
}
