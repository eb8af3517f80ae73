/*
 * Encrypts a file with a fresh random AES key and protects that key with RSA, then decrypts by
 * recovering the key. Encryption generates a 16-byte key, hands the file to OzAES and RSA-encrypts
 * the key with the public key. The result is kept only in the _encryptedSymmetricKey field.
 * Decryption RSA-decrypts that stored key with the private key and passes it back to OzAES, so it
 * works only on the same instance after a successful Encryption. Failures are reported as false
 * rather than as exceptions.
 */
using System;
using System.Security.Cryptography;
using Ozeki;

namespace Ozeki.Common {
    internal class CryptoMethod : ICryptoMethod {
        /// <summary>
        /// RSA size in bits, passed to each RSACryptoServiceProvider constructor before the XML key
        /// is imported.
        /// </summary>
        private readonly int _keySize;
        /// <summary>
        /// The RSA-encrypted AES key from the last Encryption. It is null until then and is
        /// overwritten by each later call, so a file encrypted earlier can no longer be decrypted
        /// through this instance.
        /// </summary>
        private byte[] _encryptedSymmetricKey;

        public RSAKeys Keys { get; private set; }

        /// <summary>
        /// The parameter order is public then private, while RSAKeys takes private then public, so
        /// the call below passes them swapped to match.
        /// </summary>
        internal CryptoMethod(int keySize, string publicKey, string privateKey) {
            _keySize = keySize;
            Keys = new RSAKeys(privateKey, publicKey);
        }

        public bool Encryption(string inputFile, string outputFile) {
            if (string.IsNullOrEmpty(inputFile) || string.IsNullOrEmpty(outputFile)) {
                return false;
            }
            // 16 random bytes form a 128-bit AES key, new for every call.
            var symmteryKey = this.GenerateRandomByteArray();

            if (symmteryKey == null) {
                return false;
            }

            // The file is encrypted before the key is wrapped. If RSA then fails, OzAES has
            // already run, the method returns false and the stored key becomes null.
            if (!this.AESEncryptFile(inputFile, outputFile, symmteryKey)) {
                return false;
            }
            _encryptedSymmetricKey = this.RSAEncryption(symmteryKey, _keySize, Keys.PublicKey);
            if (_encryptedSymmetricKey == null) {
                return false;
            }
            return true;
        }

        public bool Decryption(string inputFile, string outputFile) {
            if (string.IsNullOrEmpty(inputFile) || string.IsNullOrEmpty(outputFile)) {
                return false;
            }

            // Without a key from a prior Encryption on this instance there is nothing to decrypt
            // with.
            if (_encryptedSymmetricKey == null) {
                return false;
            }

            var decryptedSymmetricKey = this.RSADecryption(_encryptedSymmetricKey, _keySize, Keys.PrivateKey);

            if (decryptedSymmetricKey == null) {
                return false;
            }

            if (!this.AESDecryptFile(inputFile, outputFile, decryptedSymmetricKey)) {
                return false;
            }

            return true;
        }

        private byte[] RSAEncryption(byte[] data, int keySize, string publicKey) {
            var encryptedData = new byte[0];
            using (var rsa = new RSACryptoServiceProvider(keySize)) {
                try {
                    rsa.FromXmlString(publicKey);
                    // The true argument selects OAEP padding. Any exception, such as a malformed
                    // XML key, makes the method return null instead of the empty array.
                    encryptedData = rsa.Encrypt(data, true);
                } catch (Exception) {
                    return null;
                }
            }
            return encryptedData;
        }

        private byte[] RSADecryption(byte[] encryptedData, int keySize, string privateKey) {
            var decryptedData = new byte[0];
            using (var rsa = new RSACryptoServiceProvider(keySize)) {
                try {
                    rsa.FromXmlString(privateKey);
                    decryptedData = rsa.Decrypt(encryptedData, true);
                } catch (Exception) {
                    return null;
                }
            }
            return decryptedData;
        }

        private bool AESEncryptFile(string inputFile, string outputFile, byte[] key) {
            var bp = new RawProgress();
            // A fresh RawProgress is passed by ref and is not read afterwards.
            return OzAES.AESEncryptFile(inputFile, outputFile, key, ref bp);
        }

        private bool AESDecryptFile(string inputFile, string outputFile, byte[] key) {
            var bp = new RawProgress();
            return OzAES.AESDecryptFile(inputFile, outputFile, key, ref bp);
        }

        private byte[] GenerateRandomByteArray() {
            return RandomNumberGenerator.GetBytes(16);
        }
    }

    /// <summary>
    /// Single creation point that hides the internal CryptoMethod behind ICryptoMethod.
    /// </summary>
    internal static class CryptoMethodFactory {
        internal static ICryptoMethod GetCryptoMethod(int keySize, string publicKey, string privateKey) {
            return new CryptoMethod(keySize, publicKey, privateKey);
        }
    }
}
