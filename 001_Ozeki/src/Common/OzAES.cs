using System;
using System.IO;
using System.Security.Cryptography;

namespace Ozeki.Common
{
    /// <summary>
    /// AES file encryption. The output starts with the random 16-byte IV, followed by the
    /// CBC/PKCS7 cipher text.
    /// </summary>
    internal static class OzAES
    {
        /// <summary>
        /// False if a file cannot be read or written or the key has a wrong length.
        /// </summary>
        public static bool AESEncryptFile(string inputFile, string outputFile, byte[] key, ref RawProgress progress)
        {
            try
            {
                using (var aes = Aes.Create())
                using (var input = File.OpenRead(inputFile))
                using (var output = File.Create(outputFile))
                {
                    aes.Key = key;
                    aes.GenerateIV();
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        input.CopyTo(crypto);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads what AESEncryptFile wrote. False also when the key is wrong.
        /// </summary>
        public static bool AESDecryptFile(string inputFile, string outputFile, byte[] key, ref RawProgress progress)
        {
            try
            {
                using (var aes = Aes.Create())
                using (var input = File.OpenRead(inputFile))
                {
                    var iv = new byte[16];
                    if (input.Read(iv, 0, iv.Length) != iv.Length)
                        return false;
                    aes.Key = key;
                    aes.IV = iv;
                    using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    using (var output = File.Create(outputFile))
                    {
                        crypto.CopyTo(output);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
