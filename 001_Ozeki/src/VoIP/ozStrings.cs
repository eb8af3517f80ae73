using System;
using System.Security.Cryptography;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Random strings for SIP tags and Call-IDs.
    /// </summary>
    internal static class ozStrings
    {
        private const string Characters = "abcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// Lowercase letters and digits, from a cryptographic random source.
        /// </summary>
        public static string RandomString(int length)
        {
            char[] result = new char[length];
            for (int i = 0; i < length; i++)
                result[i] = Characters[RandomNumberGenerator.GetInt32(Characters.Length)];
            return new string(result);
        }
    }
}
