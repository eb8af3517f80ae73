using System;
using System.Security.Cryptography;
using System.Text;

namespace Ozeki.Common
{
    /// <summary>
    /// Provides extension method for string types for servicing MD5 creation.
    /// </summary>
    public static class MD5String
    {
        /// <summary>
        /// Returns MD5 HASH from a string.
        /// </summary>
        /// <param name="str">The string, which is used to create the MD5 HASH. (This is a extension method, that means the source parameter of this function is the string instance that you called.)</param>
        public static String MD5(this String str)
        {
            // Encoding.Default is the system code page, so the same text can hash differently on
            // other machines. Null input throws here.
            var strBytes = Encoding.Default.GetBytes(str);
            try
            {
                var md5 = new MD5CryptoServiceProvider();
                var md5Data = md5.ComputeHash(strBytes);
                var result = "";
                foreach (var i in md5Data)
                {
                    // Each byte becomes two hex digits, e.g. 10 gives "0a", so the result is 32
                    // lowercase characters.
                    if (i < 16) result += "0" + i.ToString("x");
                    else result += i.ToString("x");
                }
                return result;
            }
            catch
            {
                throw;
            }
        }
    }
}
