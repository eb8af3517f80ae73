using System.Security.Cryptography;

namespace Ozeki
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class OzCommonStrings
    {
        const string Alphanumerics = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        const string NonAlphanumerics = "!@#$%*-_+=?";

        /// <summary>
        /// A random password of the given length with at least the given number of
        /// non-alphanumeric characters.
        /// </summary>
        public static string RandomPassword(int length, int numberOfNonAlphanumericCharacters)
        {
            var chars = new char[length];
            for (int i = 0; i < length; i++)
            {
                var set = i < numberOfNonAlphanumericCharacters ? NonAlphanumerics : Alphanumerics;
                chars[i] = set[RandomNumberGenerator.GetInt32(set.Length)];
            }
            RandomNumberGenerator.Shuffle<char>(chars);
            return new string(chars);
        }

        public static string UpperFirst(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return char.ToUpperInvariant(text[0]) + text.Substring(1);
        }
    }
}
