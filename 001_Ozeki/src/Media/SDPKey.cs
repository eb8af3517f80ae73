/*
 * Stores the method and optional key of an SDP key line, and prints them as one k= line ending in
 * CRLF.
 */
namespace Ozeki.Media
{
    /// <summary>
    /// k=&lt;method&gt;[:&lt;encryption key&gt;]
    /// </summary>
    public class SDPKey : SDPField
    {
        public KeyMethod Method { get; private set; }

        public string Key { get; private set; }

        public SDPKey(KeyMethod method)
            : this(method, null)
        {
        }

        public SDPKey(KeyMethod method, string key)
        {
            Method = method;
            Key = key;
        }

        public override string PrintSDPData()
        {
            switch (Method)
            {
                case KeyMethod.Prompt:
                    return "k=prompt\r\n";
                case KeyMethod.Clear:
                    return "k=clear:" + Key + "\r\n";
                case KeyMethod.Base64:
                    return "k=base64:" + Key + "\r\n";
                // Any method other than Prompt, Clear or Base64 prints as uri. Prompt ignores Key.
                // A null Key prints as nothing after the colon, so Clear with no key gives
                // "k=clear:".
                default:
                    return "k=uri:" + Key + "\r\n";
            }
        }
    }
}
