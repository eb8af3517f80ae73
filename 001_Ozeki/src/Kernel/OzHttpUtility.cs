using System.Net;

namespace Ozeki
{
    /// <summary>
    /// URL helpers.
    /// </summary>
    public static class OzHttpUtility
    {
        /// <summary>
        /// The text with its %XX escapes (UTF-8) and '+' signs turned back into characters.
        /// </summary>
        public static string UrlDecode(string text)
        {
            return WebUtility.UrlDecode(text);
        }
    }
}
