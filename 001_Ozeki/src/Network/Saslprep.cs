using System.Globalization;
using System.Text;

namespace Ozeki.Network
{
    /// <summary>
    /// SASLprep string preparation (RFC 4013), used for STUN user names and passwords.
    /// </summary>
    internal static class Saslprep
    {
        /// <summary>
        /// Non-ASCII spaces become a plain space, characters "commonly mapped to nothing"
        /// (RFC 3454 table B.1) are dropped, and the result is normalized to form KC.
        /// </summary>
        public static string SASLprep(string value)
        {
            if (value == null)
                return null;
            var sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (IsMappedToNothing(c))
                    continue;
                if (c != ' ' && CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.SpaceSeparator)
                    sb.Append(' ');
                else
                    sb.Append(c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormKC);
        }

        private static bool IsMappedToNothing(char c)
        {
            switch (c)
            {
                case '\u00AD':
                case '\u034F':
                case '\u1806':
                case '\u180B':
                case '\u180C':
                case '\u180D':
                case '\u200B':
                case '\u200C':
                case '\u200D':
                case '\u2060':
                case '\uFEFF':
                    return true;
            }
            return c >= '\uFE00' && c <= '\uFE0F';
        }
    }
}
