using System.Security.Cryptography;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Extension methods on strings.
    /// </summary>
    public static class OzStringExtensions
    {
        /// <summary>
        /// The MD5 hash of the UTF-8 text, as lower-case hex.
        /// </summary>
        public static string md5(this string text)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(text));
            var sb = new StringBuilder();
            foreach (var b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
